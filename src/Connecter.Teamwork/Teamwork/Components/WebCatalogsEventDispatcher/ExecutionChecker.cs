/*
 * Decides whether this instance should keep running the sync by comparing the dedicated syncer
 * recorded in storage with this instance's syncer. It returns true only when a syncer is recorded
 * and its SyncerID equals this instance's.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System.Threading;
   using System.Threading.Tasks;
   using Connecter.Components.WebCatalogsEventsDispatcher;

   internal class ExecutionChecker
   {
      private readonly IDedicatedSyncerStorage mDedicatedSyncerStorage;
      private readonly SyncerInfo mThisInstanceSyncerInfo;
      
      public ExecutionChecker(IDedicatedSyncerStorage dedicatedSyncerStorage, SyncerInfo thisInstanceSyncerInfo)
      {
         mDedicatedSyncerStorage = dedicatedSyncerStorage;
         mThisInstanceSyncerInfo = thisInstanceSyncerInfo;
      }

      public async Task<bool> ShouldContinueExecutionAsync(CancellationToken cancellationToken)
      {
         // The cancellation token is passed on to the storage lookup.
         var dedicatedSyncerInfo = await mDedicatedSyncerStorage.GetDedicatedSyncerAsync(cancellationToken).ConfigureAwait(false);

         // No recorded dedicated syncer means no instance owns the work, so this one stops too.
         if (dedicatedSyncerInfo == null)
         {
            return false;
         }

         // Another instance is the dedicated syncer, so this instance must stop.
         if (dedicatedSyncerInfo.SyncerID != mThisInstanceSyncerInfo.SyncerID)
         {
            return false;
         }

         return true;
      }
   }
}
