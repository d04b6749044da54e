/*
 * Provides a first-in first-out queue that several threads may share, with each push and pop
 * locking the internal list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shell
{
    public class ThreadSafeQueue<T> where T : class
    {
        private LinkedList<T> _queue = new LinkedList<T>();

        public void Push(T newObj)
        {
            lock (this._queue)
            {
                this._queue.AddLast(newObj);
            }
        }

        public T Pop()
        {
            // An empty queue yields null, which the class constraint on T allows.
            T obj = null;
            lock (this._queue)
            {
                if (0 < this._queue.Count)
                {
                    obj = this._queue.First.Value;
                    this._queue.RemoveFirst();
                }
            }
            return obj;
        }
    }
}
