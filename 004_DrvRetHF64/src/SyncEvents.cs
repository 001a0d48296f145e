/*
 * Bundles the two events the producer and consumer share: an auto-reset new-item event and a
 * manual-reset exit event, both starting unsignaled.
 */
using System.Threading;

namespace DrvRetHF64
{
  public class SyncEvents
    {
 
        public SyncEvents()
        {
            _newItemEvent = new AutoResetEvent(false);
            _exitThreadEvent = new ManualResetEvent(false);
            // The order matters because Consumer treats a WaitAny result of 1 as exit. Manual
            // reset keeps exit signaled for every thread that checks it.
            _eventArray = new WaitHandle[2];
            _eventArray[0] = _newItemEvent;
            _eventArray[1] = _exitThreadEvent;
        }
        public EventWaitHandle ExitThreadEvent { get { return _exitThreadEvent; } }
        public EventWaitHandle NewItemEvent { get { return _newItemEvent; } }
        public WaitHandle[] EventArray { get { return _eventArray; } }
        EventWaitHandle _newItemEvent;
        EventWaitHandle _exitThreadEvent;
        WaitHandle[] _eventArray;
    }
}
