/*
 * Producer half of the same demo. Until the exit event is set, it repeatedly locks the shared
 * queue through its SyncRoot, tops it up to 20 random values from 0 to 99, signals the new-item
 * event for each one, and then prints the total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DrvRetHF64
{
 public  class Producer
    {
        public Producer(Queue<int> q, SyncEvents e)
        {
            _queue = q;
            _syncEvents = e;
        }
        public void ThreadRun()
        {
            int count = 0;
            Random r = new Random();
            // WaitOne(0) only polls, so the loop spins without blocking between refills.
            while (!_syncEvents.ExitThreadEvent.WaitOne(0, false))
            {
                lock ((_queue as ICollection).SyncRoot)
                {
                    while (_queue.Count < 20)
                    {
                        _queue.Enqueue(r.Next(0, 100));
                        _syncEvents.NewItemEvent.Set();//указываем что очередь не пуста
                        count++;
                    }
                }

            }
            Console.WriteLine("Producer thread: produced {0} items", count);
        }
        //members
        private Queue<int> _queue;
        private SyncEvents _syncEvents;


    }
}
