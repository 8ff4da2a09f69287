// Stand-in for the Exchange OLE DB provider's store event interfaces (ExOLEDB) and its event flags, with only
// the members the store connector calls. The connector imports the ADODB and CDO namespaces only, so these
// types sit in CDO here. The flag values are this stand-in's own, one bit each.
namespace CDO
{
    /// <summary>
    /// The synchronous store events a sink registered on a folder receives.
    /// </summary>
    public interface IExStoreSyncEvents
    {
        void OnSyncSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);
        void OnSyncDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);
    }

    public interface IExStoreEventInfo
    {
        /// <summary>
        /// Cancels the operation; only in the begin phase.
        /// </summary>
        void Abort(int lErrorCode);
    }

    public interface IExStoreDispEventInfo
    {
        /// <summary>
        /// The ADODB Record of the item the event is about.
        /// </summary>
        object EventRecord { get; }
    }

    public enum Flagenum
    {
        cAbortDefault = 0,
        csfBegin = 0x01000000,
        csfCommit = 0x02000000,
        csfAbort = 0x04000000
    }
}
