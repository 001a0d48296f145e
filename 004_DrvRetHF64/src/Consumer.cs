/*
 * Consumer half of a queue demo. A thread loop removes one integer from the shared queue each time
 * the new-item event wakes it, stops once WaitAny reports the exit event, and then prints how many
 * items it took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


namespace DrvRetHF64
{
  public  class Consumer
    {
        public Consumer(Queue<int> q, SyncEvents e)
        {
            _queue = q;
            _syncEvents = e;
        }
        public void ThreadRun()
        {
            int count = 0;
            // WaitAny returns the lowest signaled index, so the auto-reset new-item event (index
            // 0) wins over exit (index 1). Several Set calls before one wake count as a single
            // wake, and each wake removes one item.
            while (WaitHandle.WaitAny(_syncEvents.EventArray) != 1)//пока не установлено событие выхода
            {

                // Locks the same SyncRoot object the producer locks, so a dequeue never overlaps a
                // refill.
                lock ((_queue as ICollection).SyncRoot)//блокировать пока не закончится работа в очереди
                {
                    int item = _queue.Dequeue();
                }
                count++;
            }
            Console.WriteLine("Consumer Thread: consumed {0} items", count);
        }


        private Queue<int> _queue;
        private SyncEvents _syncEvents;
  }
}
