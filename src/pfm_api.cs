using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

/// <summary>Mount flag definitions for the "flags" member of the PfmMountPoint structure</summary>
public class PfmMountFlag {
   /// <summary>
   /// Each value is a single bit, so flags are combined with bitwise OR. For example,
   /// readOnly|worldRead is 0x5.
   /// </summary>
   public static int readOnly          = 0x0000_0001;
   public static int systemVisible     = 0x0000_0002;
   public static int worldRead         = 0x0000_0004;
   public static int worldWrite        = 0x0000_0008;
   public static int uncOnly           = 0x0000_0010;
   public static int verbose           = 0x0000_0020;
   public static int folder            = 0x0000_0040;
   public static int forceUnbuffered   = 0x0000_0080;
   public static int forceBuffered     = 0x0000_0100;
   public static int desktop           = 0x0000_0200;
   public static int groupRead         = 0x0000_0400;
   public static int groupWrite        = 0x0000_0800;
   public static int groupOwned        = 0x0000_1000;
   public static int worldOwned        = 0x0000_2000;
   public static int cacheNameSpace    = 0x0000_4000;
   public static int noShellNotify     = 0x0000_8000;
   public static int browse            = 0x0001_0000;
};

/// <summary>Unmount Flag definitions for the PfmApi.Unmount function</summary>
public class PfmUnmountFlag {
   public static int background        = 0x0000_0001;
   public static int force             = 0x0000_0002;
};

/// <summary>Visible Process Id definitions for the "visibleProcessId" member of the PfmMountPoint structure</summary>
public class PfmVisibleProcessId {
   /// <summary>
   /// -1 sits outside the range of real process ids, and both Init methods use it as their default.
   /// </summary>
   public static int all               = -1;
};

/// <summary>Status Flag definitions for the PfmStatusFlag function and the PfmAlerter.CreateStatusAlerter function</summary>
public class PfmStatusFlag {
   /// <summary>
   /// Status values are single bits and can be combined, for example initializing|ready = 0x3, for
   /// use as a status mask.
   /// </summary>
   public static int initializing      = 0x0000_0001;
   public static int ready             = 0x0000_0002;
   public static int unexpectedDisconnect= 0x0000_0004;
   public static int closed            = 0x0000_0008;
};

public class PfmError {
   /// <summary>
   /// Codes run consecutively from 0 to 19, and 0 alone means success.
   /// </summary>
   public static int success           = 0;
   public static int disconnect        = 1;
   public static int cancelled         = 2;
   public static int unsupported       = 3;
   public static int invalid           = 4;
   public static int accessDenied      = 5;
   public static int outOfMemory       = 6;
   public static int failed            = 7;
   public static int notFound          = 8;
   public static int parentNotFound    = 9;
   public static int exists            = 10;
   public static int noSpace           = 11;
   public static int badName           = 12;
   public static int notEmpty          = 13;
   public static int endOfData         = 14;
   public static int notAFile          = 15;
   public static int deleted           = 16;
   public static int corruptData       = 17;
   public static int timeout           = 18;
   public static int notAFolder        = 19;
};

/// <summary>File type definitions for the "type" member of the PfmIteratorResult structure</summary>
public class PfmFileType {
   public static int none              = 0;
   public static int file              = 1;
   public static int folder            = 2;
};

/// <summary>File flag definitions for the "flags" member of the PfmIteratorResult structure</summary>
public class PfmFileFlag {
   /// <summary>
   /// invalid covers all of the low eight bits, so it overlaps every other flag in this class.
   /// Compare flags to it with equality, not a bit test: readOnly|hidden is 0x03, and 0x03 &amp;
   /// 0xff is nonzero even though the flags are valid.
   /// </summary>
   public static int invalid           = 0x0000_00ff;
   public static int readOnly          = 0x0000_0001;
   public static int hidden            = 0x0000_0002;
   public static int system            = 0x0000_0004;
   public static int execute           = 0x0000_0008;
   /// <summary>
   /// Bit 0x10 is not defined here, so archive is 0x20.
   /// </summary>
   public static int archive           = 0x0000_0020;
};

/// <summary>Extra flag definitions for the "flags2" member of the PfmIteratorResult structure</summary>
public class PfmExtraFlag {
   public static int offLine           = 0x0000_0001;  // Data not immediately available; implies dataSize is invalid.
   public static int noIndex           = 0x0000_0002;  // Don't index this file; implies updating indexed filters is pointless.
};

/// <summary>Color flag definitions for the PfmIteratorResult structure.</summary>
/// <remarks>
/// Files are assigned to one of these colors, based on the most specific attribute applied to that file. <para />
/// Visual representation of the colors is application-defined.
/// THIS ENUM IS DEPRECATED BECAUSE COLOR HINTS ARE NO LONGER AN ATTRIBUTE OF FILES.
/// </remarks>
public class PfmColor {
   public static int invalid           = 0;
   public static int @default          = 1;
   public static int gray              = 2;
   public static int green             = 3;
   public static int purple            = 4;
   public static int blue              = 5;
   public static int yellow            = 6;
   public static int red               = 7;
   public static int orange            = 8;
};

/// <summary>Used for file time values.</summary>
public class PfmTime {
   /// <summary>
   /// 0 marks a time value that is not set.
   /// </summary>
   public static int invalid           = 0;
};

/// <summary>Access level settings for access level permissions</summary>
public class PfmAccessLevel {
   /// <summary>
   /// Levels are numbered from 1 to 6 with no zero value.
   /// </summary>
   public static int readInfo          = 1;
   public static int readData          = 2;
   public static int writeInfo         = 3;
   public static int delete_           = 4;
   public static int writeData         = 5;
   public static int owner             = 6;
};

/// <summary>Format Volume Flag definitions for the PfmApi.FormatVolume function</summary>
public class PfmVolumeFlag {
   /// <summary>
   /// Bits 0x20 through 0x80 are not defined here. The no...Time flags start at 0x100.
   /// </summary>
   public static int readOnly          = 0x0000_0001;
   public static int compressed        = 0x0000_0002;
   public static int encrypted         = 0x0000_0004;
   public static int caseSensitive     = 0x0000_0008;
   public static int touchMap          = 0x0000_0010;
   public static int noCreateTime      = 0x0000_0100;
   public static int noAccessTime      = 0x0000_0200;
   public static int noWriteTime       = 0x0000_0400;
   public static int noChangeTime      = 0x0000_0800;
};

/// <summary>
/// flags taken by the flags parameter to PfmApi.FlushVolume
/// </summary>
public class PfmFlushFlag {
   public static int open              = 0x0000_0001;
};

/// <summary>
/// flags taken by the flags parameter to PfmApi.LockFile
/// </summary>
public class PfmLockFileFlag {
   public static int forWrite          = 0x0000_0001;
};

/// <summary>Parameters for the PfmApi.CreateMount function</summary>
public struct PfmMountCreateParams {
   /// <summary>PFM file name</summary>
   public String mountFileName;

   /// <summary>Internal PFM flags</summary>
   public int mountFlags;

   /// <summary>Id of user process; or pfmAllProcess</summary>
   public int visibleProcessId;

   /// <summary>Letter for mounted drive (A-Z)</summary>
   public Char driveLetter;

   /// <summary>Reserved (must be null)</summary>
   public String ownerId;

   /// <summary>PFM file handle to write formatter responses</summary>
   public SafeFileHandle toFormatterWrite;

   /// <summary>PFM file handle to read formatter requests</summary>
   public SafeFileHandle fromFormatterRead;

   /// <summary>PFM file handle to write authenticator commands</summary>
   public SafeFileHandle toAuthWrite;

   /// <summary>PFM file handle to read authenticator responses</summary>
   public SafeFileHandle fromAuthRead;

   /// <summary>A function to initialize PfmMountCreateParams.</summary>
   public void Init () {
      // A default-constructed struct has visibleProcessId 0, not all (-1), so call Init before
      // use. Init sets only this field and leaves the others unchanged.
      this.visibleProcessId = PfmVisibleProcessId.all;
   }
};

/// <summary>Mount flag definitions for the "mountFlags" member of the PfmFileMountPoint structure</summary>
public class PfmFileMountFlag {
   /// <summary>
   /// Bit 0x08 is not defined here, so logon is 0x10.
   /// </summary>
   public static int consoleUi         = 0x0000_0001;
   public static int inProcess         = 0x0000_0002;
   public static int verbose           = 0x0000_0004;
   public static int logon             = 0x0000_0010;
   public static int editOptions       = 0x0000_0020;
};

/// <summary>Parameters for the PfmApi.CreateFileMount function</summary>
public struct PfmFileMountCreateParams {
   /// <summary>PFM file name</summary>
   public String mountFileName;

   /// <summary>mount point file name or drive Id (Wide Char); "Any" means pick any available drive</summary>
   public String mountPoint;

   /// <summary>Internal PFM flags</summary>
   public int mountFlags; // PfmMountFlag flags;

   /// <summary>UI flags</summary>
   public int fileMountFlags; // PfmFileMountFlag flags

   /// <summary>Id of user process; or pfmAllProcess</summary>
   public int visibleProcessId;

   /// <summary>Letter for mounted drive (A-Z)</summary>
   public Char driveLetter;

   /// <summary>Reserved (must be null)</summary>
   public String ownerId;

   /// <summary>Optional: PFM file name of formatter to use</summary>
   public String formatterName;

   /// <summary>Optional: password for formatter or {NULL}</summary>
   public SecureString password;

   /// <summary>Optional: client-specific user interface object</summary>
   public PfmFileMountUi ui;

   /// <summary>A function to initialize PfmFileMountCreateParams.</summary>
   public void Init () {
      // As with PfmMountCreateParams, this field would default to 0 without Init. Init changes no
      // other field.
      this.visibleProcessId = PfmVisibleProcessId.all;
   }
};

/// <summary>Install status definitions</summary>
public class PfmInst {
   /// <summary>
   /// 0 means installed, and any nonzero value is a reason the install is absent or older.
   /// </summary>
   public static int installed         = 0;
   public static int oldBuild          = 1;
   public static int oldVersion        = 2;
   public static int notInstalled      = 3;
};

/// <summary>PfmMount interface class implementation.</summary>
internal unsafe partial class ShimMount : PfmMount {
   /// <summary>Attached mount object.</summary>
   public PfmNative.PfmMount* mount;

   /// <summary>Class constructor that consumes a mount object.</summary>
   public ShimMount (PfmNative.PfmMount** inMount) {
      // Takes ownership. The native pointer is copied and the caller's slot is set to null, so
      // only this wrapper releases the object and the caller must not use or release it
      // afterwards. If the caller's slot already held null, the wrapper holds null too.
      this.mount  = *inMount;
      *inMount    = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      // Explicit Dispose and the finalizer path both reach the native release through this call.
      Close ();
   }

   /// <summary>Formatter control function; passed on to the native mount.</summary>
   /// 
   /// <param name="controlCode">[IN] Formatter-specific control code.</param>
   /// <param name="input">[IN] Data to be sent to formatter.</param>
   /// <param name="inputSize">[IN] Size (in bytes) of the input buffer.</param>
   /// <param name="output">[IN/OUT] Pointer to buffer for returned data.</param>
   /// <param name="maxOutputSize">[IN] Maximum size (in bytes) of output buffer.</param>
   /// <param name="outputSize">[IN/OUT] Size (in bytes) of data returned by formatter.</param>
   /// 	
   /// <returns>The PfmError code that the mount returns.</returns>
   public virtual int Control(
      int controlCode,
      Byte[] input,
      int inputSize,
      ref Byte[] output,
      int maxOutputSize,
      ref int outputSize
   ) {
      // outputSize is set from what the mount reports it wrote into output.
      fixed (Byte* inputData = input)
      fixed (Byte* outputData = output) {
         int size = outputSize;
         int error = this.mount->table->Control (this.mount, controlCode, inputData, inputSize, outputData, maxOutputSize, &size);
         outputSize = size;
         return error;
      }
   }

   /// <summary>Waits for the formatter to be ready.</summary>
   /// 
   /// <param name="timeoutMsecs">Gets milliseconds connection can be suspended before error is returned.</param>
   /// 	
   /// <returns>The PfmError code that the mount returns.</returns>
   public virtual int WaitReady(
      int timeoutMsecs
   ) {
      return this.mount->table->WaitReady (this.mount, timeoutMsecs);
   }

   /// <summary>Closes the connection to the volume.</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      // Both paths run the same release, so explicit Dispose and finalization tear down the native
      // object identically.
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      // Dispose(true) has already released the native object, so the finalizer is suppressed to
      // keep it from running the release a second time.
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmFileMount interface implementation.</summary>
internal unsafe partial class ShimFileMount : PfmFileMount {
   /// <summary>Attached file mount object.</summary>
   public PfmNative.PfmFileMount* fileMount;

   /// <summary>Attached mount object.</summary>
   public PfmMount mount;

   /// <summary>Attached UI callback object.</summary>
   public ShimFileMountUi* ui;

   /// <summary>Class constructor that consumes a file mount object.</summary>
   public ShimFileMount (PfmNative.PfmFileMount** inFileMount) {
      // Takes ownership in the same way as ShimMount: the caller's pointer is cleared, so only
      // this wrapper releases the file mount. The mount field is not set here and stays null until
      // assigned.
      this.fileMount = *inFileMount;
      *inFileMount   = null;
      // No UI callback object is attached at construction.
      this.ui        = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmIterator interface implementation.</summary>
internal unsafe partial class ShimIterator : PfmIterator {
   /// <summary>Attached iterator object.</summary>
   public PfmNative.PfmIterator* iterator;

   /// <summary>Class constructor that consumes an iterator object.</summary>
   public ShimIterator (PfmNative.PfmIterator** inIterator) {
      // Takes ownership: the caller's pointer is cleared, so the iterator is released only through
      // this wrapper.
      this.iterator = *inIterator;
      *inIterator   = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmMonitor interface implementation;</summary>
internal unsafe partial class ShimMonitor : PfmMonitor {
   /// <summary>Attached monitor object.</summary>
   public PfmNative.PfmMonitor* monitor;

   /// <summary>Class constructor that consumes a monitor object.</summary>
   public ShimMonitor (PfmNative.PfmMonitor** inMonitor) {
      // Takes ownership: the caller's pointer is cleared, so the monitor is released only through
      // this wrapper.
      this.monitor = *inMonitor;
      *inMonitor   = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmAlerter interface implementation;</summary>
internal unsafe partial class ShimAlerter : PfmAlerter {
   /// <summary>Attached alerter object.</summary>
   public PfmNative.PfmAlerter* alerter;

   /// <summary>Class constructor that consumes an alerter object.</summary>
   public ShimAlerter (PfmNative.PfmAlerter** inAlerter) {
      // Takes ownership: the caller's pointer is cleared, so the alerter is released only through
      // this wrapper.
      this.alerter = *inAlerter;
      *inAlerter   = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmFileLock interface implementation;</summary>
internal unsafe partial class ShimFileLock : PfmFileLock {
   /// <summary>Attached lock object.</summary>
   public PfmNative.PfmFileLock* fileLock;

   /// <summary>Class constructor that consumes a file-lock object.</summary>
   public ShimFileLock (PfmNative.PfmFileLock** inFileLock) {
      // Takes ownership: the caller's pointer is cleared, so the lock is released only through
      // this wrapper.
      this.fileLock = *inFileLock;
      *inFileLock   = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmApi interface implementation.</summary>
internal unsafe partial class ShimApi : PfmApi {
   /// <summary>Attached API object.</summary>
   public PfmNative.PfmApi* api;

   /// <summary>Hresult of the initialization function.</summary>
   public int initError;

   /// <summary>Class constructor that consumes an api object.</summary>
   public ShimApi (PfmNative.PfmApi** inApi) {
      // Takes ownership: the caller's pointer is cleared. initError is not set here and stays 0
      // until assigned.
      this.api    = *inApi;
      *inApi      = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>Defines a Marshaller list result list</summary>
internal unsafe class ShimMarshallerListResult : PfmMarshallerListResult, IDisposable {
   /// <summary>Attached list-result object.</summary>
   public PfmNative.PfmMarshallerListResult* listResult;

   /// <summary>Class constructor that consumes a list-result object.</summary>
   public ShimMarshallerListResult (PfmNative.PfmMarshallerListResult* inListResult) {
      // Unlike the other wrappers, this stores the pointer without clearing the caller's copy. The
      // wrapper does not take ownership, and nothing in this class releases the native list
      // result.
      this.listResult = inListResult;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
   }

   /// <summary>Detaches the list-result object.</summary>
   private void ReleaseListResult () {
      this.listResult = null;
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      if (disposing) {
         // Dispose only drops the reference. On the finalizer path (disposing false) the pointer
         // is left as it is, which changes nothing because no native release happens here.
         this.listResult = null;
      }
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};

/// <summary>PfmMarshaller interface implementation.</summary>
internal unsafe partial class ShimMarshaller : PfmMarshaller {
   /// <summary>Attached marshaller object.</summary>
   public PfmNative.PfmMarshaller* marshaller;

   /// <summary>Handle for writing status.</summary>
   public SafeFileHandle statusWrite;

   /// <summary>Class constructor that consumes a marshaller object.</summary>
   public ShimMarshaller (PfmNative.PfmMarshaller** inMarshaller) {
      // Takes ownership: the caller's pointer is cleared. statusWrite is not set here and stays
      // null until assigned.
      this.marshaller = *inMarshaller;
      *inMarshaller   = null;
   }

   /// <summary>Internal dispose function.</summary>
   private void InternalDispose () {
      Close ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
      InternalDispose ();
   }

   /// <summary>Implemented per the IDisposable spec</summary>
   public void Dispose () {
      Dispose (true);
      GC.SuppressFinalize (this);
   }
};
