// Stand-in for the native file-mount API, which runs only on its own host and on no machine here.
// It hands out native objects of the PfmNative layouts in unmanaged memory; each table's Release
// frees its object and counts it off the live ones. Only the tests compile it in.
using System;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>Plain stand-in for the native file-mount API.</summary>
internal static unsafe class PfmNativeStub {
   /// <summary>Number of objects handed out and not yet released.</summary>
   public static int live;

   /// <summary>Table shared by every object but mounts.</summary>
   private static readonly PfmNative.Table* table = NewTable<PfmNative.Table> ();

   /// <summary>Table shared by every mount.</summary>
   private static readonly PfmNative.MountTable* mountTable = NewMountTable ();

   /// <summary>Allocates the mounts' table.</summary>
   private static PfmNative.MountTable* NewMountTable () {
      PfmNative.MountTable* t = NewTable<PfmNative.MountTable> ();
      t->WaitReady = &WaitReady;
      t->Control   = &Control;
      return t;
   }

   /// <summary>Allocates a table whose Release frees its object.</summary>
   private static T* NewTable<T> () where T : unmanaged {
      T* t = (T*) NativeMemory.AllocZeroed ((nuint) sizeof (T));
      ((PfmNative.Table*) t)->Release = &Release;
      return t;
   }

   /// <summary>Allocates a live object of the given size that starts with the given table.</summary>
   private static void* New (int size, void* withTable) {
      void* obj = NativeMemory.AllocZeroed ((nuint) size);
      *(void**) obj = withTable;
      Interlocked.Increment (ref live);
      return obj;
   }

   /// <summary>Creates an owned object other than a mount.</summary>
   public static T* Create<T> () where T : unmanaged {
      return (T*) New (sizeof (T), table);
   }

   /// <summary>A mount and whether it is ready.</summary>
   private struct Mount {
      public PfmNative.PfmMount native;
      public bool ready;
   };

   /// <summary>Creates a mount that is ready or never becomes ready.</summary>
   public static PfmNative.PfmMount* CreateMount (bool ready) {
      Mount* mount = (Mount*) New (sizeof (Mount), mountTable);
      mount->ready = ready;
      return &mount->native;
   }

   [UnmanagedCallersOnly]
   private static int WaitReady (PfmNative.PfmMount* mount, int timeoutMsecs) {
      if (((Mount*) mount)->ready) {
         return PfmError.success;
      }
      Thread.Sleep (timeoutMsecs);
      return PfmError.timeout;
   }

   /// <summary>Answers as an echo formatter: copies the input into the output.</summary>
   [UnmanagedCallersOnly]
   private static int Control (PfmNative.PfmMount* mount, int controlCode, byte* input, int inputSize, byte* output, int maxOutputSize, int* outputSize) {
      *outputSize = Math.Min (inputSize, maxOutputSize);
      Buffer.MemoryCopy (input, output, maxOutputSize, *outputSize);
      return PfmError.success;
   }

   [UnmanagedCallersOnly]
   private static void Release (void* obj) {
      NativeMemory.Free (obj);
      Interlocked.Decrement (ref live);
   }
};
