/*
 * Tests the Shim wrappers against PfmNativeStub, whose live count shows each native release. The
 * flag and parameter tests check constants and Init. Owns checks that wrapping takes the pointer
 * out of its slot and that only the first Dispose releases it. The mount test calls WaitReady and
 * Control through the mount table. The finalizer test abandons a wrapper and forces a collection.
 */
using System;
using System.Runtime.CompilerServices;
using Xunit;

// The tests count the stand-in's live objects, so they run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public unsafe class ShimTests {
   /// <summary>
   /// Builds a wrapper from a slot address, so Owns can drive every Shim constructor the same way.
   /// </summary>
   unsafe delegate IDisposable Wrap<T> (T** slot) where T : unmanaged;

   [Fact]
   public void FlagsCombineAsTheirCommentsSay () {
      Assert.Equal (0x5, PfmMountFlag.readOnly | PfmMountFlag.worldRead);
      Assert.Equal (0x3, PfmStatusFlag.initializing | PfmStatusFlag.ready);
      int flags = PfmFileFlag.readOnly | PfmFileFlag.hidden;
      Assert.NotEqual (PfmFileFlag.invalid, flags);
      // readOnly|hidden is not equal to invalid, yet it shares at least one bit with it.
      Assert.NotEqual (0, flags & PfmFileFlag.invalid);
   }

   [Fact]
   public void InitSetsVisibleProcessIdAndKeepsTheRest () {
      var mountParams = new PfmMountCreateParams { mountFileName = "a.pfm" };
      mountParams.Init ();
      Assert.Equal (PfmVisibleProcessId.all, mountParams.visibleProcessId);
      Assert.Equal ("a.pfm", mountParams.mountFileName);

      var fileParams = new PfmFileMountCreateParams { mountFlags = PfmMountFlag.readOnly };
      fileParams.Init ();
      Assert.Equal (PfmVisibleProcessId.all, fileParams.visibleProcessId);
      Assert.Equal (PfmMountFlag.readOnly, fileParams.mountFlags);
   }

   /// <summary>
   /// Trace for a fresh object: live stays at before while the wrapper is built and drops to
   /// before-1 at the first Dispose. It then stays there through the second Dispose and through the
   /// wrapper built on the emptied slot.
   /// </summary>
   static void Owns<T> (T* obj, Wrap<T> wrap) where T : unmanaged {
      int before = PfmNativeStub.live;
      T* slot = obj;
      IDisposable shim = wrap (&slot);
      // The constructor must empty the slot, so the object has only one owner.
      Assert.True (slot == null);
      Assert.Equal (before, PfmNativeStub.live);
      shim.Dispose ();
      Assert.Equal (before - 1, PfmNativeStub.live);
      shim.Dispose ();
      // The slot is null by now, so this wrapper holds nothing and its Dispose releases nothing.
      wrap (&slot).Dispose ();
      Assert.Equal (before - 1, PfmNativeStub.live);
   }

   [Fact]
   public void EachWrapperOwnsAndReleasesItsObjectOnce () {
      Owns (PfmNativeStub.CreateMount (true), p => new ShimMount (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmFileMount> (), p => new ShimFileMount (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmIterator> (), p => new ShimIterator (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmMonitor> (), p => new ShimMonitor (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmAlerter> (), p => new ShimAlerter (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmFileLock> (), p => new ShimFileLock (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmApi> (), p => new ShimApi (p));
      Owns (PfmNativeStub.Create<PfmNative.PfmMarshaller> (), p => new ShimMarshaller (p));
   }

   [Fact]
   public void MountAnswersWaitReadyAndControl () {
      PfmNative.PfmMount* ready = PfmNativeStub.CreateMount (true);
      PfmNative.PfmMount* notReady = PfmNativeStub.CreateMount (false);
      using (var mount = new ShimMount (&ready))
      using (var never = new ShimMount (&notReady)) {
         Assert.Equal (PfmError.success, mount.WaitReady (1000));
         // The never-ready mount sleeps the whole 10 ms timeout before it returns timeout.
         Assert.Equal (PfmError.timeout, never.WaitReady (10));

         byte[] input = { 1, 2, 3 };
         byte[] output = new byte[8];
         int outputSize = 0;
         // The echo copies min(3, 8) = 3 bytes, so outputSize is 3 and the first three bytes of
         // output match input.
         Assert.Equal (PfmError.success, mount.Control (7, input, input.Length, ref output, output.Length, ref outputSize));
         Assert.Equal (3, outputSize);
         Assert.Equal (input, output[..3]);
      }
   }

   /// <summary>
   /// Without inlining, the wrapper is unreachable once Abandon returns, so the collection can
   /// finalize it.
   /// </summary>
   [MethodImpl (MethodImplOptions.NoInlining)]
   static void Abandon () {
      PfmNative.PfmIterator* obj = PfmNativeStub.Create<PfmNative.PfmIterator> ();
      new ShimIterator (&obj);
   }

   [Fact]
   public void FinalizerReleasesAnUndisposedWrapper () {
      int before = PfmNativeStub.live;
      Abandon ();
      GC.Collect ();
      // Blocks until the finalizer has run, so the count below includes its release.
      GC.WaitForPendingFinalizers ();
      Assert.Equal (before, PfmNativeStub.live);
   }

   [Fact]
   public void ListResultKeepsThePointerAndReleasesNothing () {
      // The object has no table: a release through one would fault.
      var listResult = new PfmNative.PfmMarshallerListResult ();
      var shim = new ShimMarshallerListResult (&listResult);
      Assert.True (shim.listResult == &listResult);
      shim.Dispose ();
   }
};
