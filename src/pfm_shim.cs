using System;

/// <summary>A mounted volume; implemented by ShimMount.</summary>
public interface PfmMount : IDisposable {
   int Control (int controlCode, Byte[] input, int inputSize, ref Byte[] output, int maxOutputSize, ref int outputSize);
   int WaitReady (int timeoutMsecs);
};

/// <summary>A file mount; implemented by ShimFileMount.</summary>
public interface PfmFileMount : IDisposable {};

/// <summary>An iterator; implemented by ShimIterator.</summary>
public interface PfmIterator : IDisposable {};

/// <summary>A monitor; implemented by ShimMonitor.</summary>
public interface PfmMonitor : IDisposable {};

/// <summary>An alerter; implemented by ShimAlerter.</summary>
public interface PfmAlerter : IDisposable {};

/// <summary>A file lock; implemented by ShimFileLock.</summary>
public interface PfmFileLock : IDisposable {};

/// <summary>The API object; implemented by ShimApi.</summary>
public interface PfmApi : IDisposable {};

/// <summary>A marshaller; implemented by ShimMarshaller.</summary>
public interface PfmMarshaller : IDisposable {};

/// <summary>A marshaller list result; implemented by ShimMarshallerListResult.</summary>
public interface PfmMarshallerListResult {};

/// <summary>Client-specific user interface object; the library's caller implements it.</summary>
public interface PfmFileMountUi {};

/// <summary>Unmanaged UI callback object that ShimFileMount points to.</summary>
internal struct ShimFileMountUi {};

/// <summary>
/// Native objects of the file-mount API that the Shim classes point to. Each owned object starts
/// with a pointer to its table of native entry points, and each table starts with Release.
/// </summary>
internal static unsafe class PfmNative {
   /// <summary>Table of native entry points of an owned object.</summary>
   public struct Table {
      /// <summary>Releases the object.</summary>
      public delegate* unmanaged<void*, void> Release;
   };

   /// <summary>Table of native entry points of a mount.</summary>
   public struct MountTable {
      /// <summary>Releases the mount.</summary>
      public delegate* unmanaged<void*, void> Release;

      /// <summary>Waits up to timeoutMsecs for the mount to be ready; returns a PfmError code.</summary>
      public delegate* unmanaged<PfmMount*, int, int> WaitReady;

      /// <summary>
      /// Sends the formatter a control code with input and inputSize; fills output up to
      /// maxOutputSize, sets *outputSize, and returns a PfmError code.
      /// </summary>
      public delegate* unmanaged<PfmMount*, int, byte*, int, byte*, int, int*, int> Control;
   };

   public struct PfmMount { public MountTable* table; };
   public struct PfmFileMount { public Table* table; };
   public struct PfmIterator { public Table* table; };
   public struct PfmMonitor { public Table* table; };
   public struct PfmAlerter { public Table* table; };
   public struct PfmFileLock { public Table* table; };
   public struct PfmApi { public Table* table; };
   public struct PfmMarshaller { public Table* table; };
   public struct PfmMarshallerListResult {};

   /// <summary>
   /// Releases the object in the slot through its table's Release and clears the slot, so the
   /// object is released once; a slot that holds null releases nothing.
   /// </summary>
   public static void Release<T> (ref T* slot) where T : unmanaged {
      T* obj = slot;
      slot   = null;
      if (obj != null) {
         (*(Table**) obj)->Release (obj);
      }
   }
};

internal unsafe partial class ShimMount {
   /// <summary>Releases the attached mount object.</summary>
   public void Close () {
      PfmNative.Release (ref this.mount);
   }

   /// <summary>Finalizer; releases the mount object if Dispose was not called.</summary>
   ~ShimMount () {
      Dispose (false);
   }
};

internal unsafe partial class ShimFileMount {
   /// <summary>Releases the attached file mount object.</summary>
   public void Close () {
      PfmNative.Release (ref this.fileMount);
   }

   /// <summary>Finalizer; releases the file mount object if Dispose was not called.</summary>
   ~ShimFileMount () {
      Dispose (false);
   }
};

internal unsafe partial class ShimIterator {
   /// <summary>Releases the attached iterator object.</summary>
   public void Close () {
      PfmNative.Release (ref this.iterator);
   }

   /// <summary>Finalizer; releases the iterator object if Dispose was not called.</summary>
   ~ShimIterator () {
      Dispose (false);
   }
};

internal unsafe partial class ShimMonitor {
   /// <summary>Releases the attached monitor object.</summary>
   public void Close () {
      PfmNative.Release (ref this.monitor);
   }

   /// <summary>Finalizer; releases the monitor object if Dispose was not called.</summary>
   ~ShimMonitor () {
      Dispose (false);
   }
};

internal unsafe partial class ShimAlerter {
   /// <summary>Releases the attached alerter object.</summary>
   public void Close () {
      PfmNative.Release (ref this.alerter);
   }

   /// <summary>Finalizer; releases the alerter object if Dispose was not called.</summary>
   ~ShimAlerter () {
      Dispose (false);
   }
};

internal unsafe partial class ShimFileLock {
   /// <summary>Releases the attached lock object.</summary>
   public void Close () {
      PfmNative.Release (ref this.fileLock);
   }

   /// <summary>Finalizer; releases the lock object if Dispose was not called.</summary>
   ~ShimFileLock () {
      Dispose (false);
   }
};

internal unsafe partial class ShimApi {
   /// <summary>Releases the attached API object.</summary>
   public void Close () {
      PfmNative.Release (ref this.api);
   }

   /// <summary>Finalizer; releases the API object if Dispose was not called.</summary>
   ~ShimApi () {
      Dispose (false);
   }
};

internal unsafe partial class ShimMarshaller {
   /// <summary>Releases the attached marshaller object.</summary>
   public void Close () {
      PfmNative.Release (ref this.marshaller);
   }

   /// <summary>Finalizer; releases the marshaller object if Dispose was not called.</summary>
   ~ShimMarshaller () {
      Dispose (false);
   }
};
