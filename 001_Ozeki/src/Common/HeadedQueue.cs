/*
 * Holds a FIFO of raw TS items plus one current TF head. Dequeue takes the oldest TS, turns it
 * into a TF with the caller's function and makes that the ActualElement, which stays until the
 * next Dequeue or Clear.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Common
{
    public class HeadedQueue<TF,TS> where TF : class where TS : class
    {
        private readonly Queue<TS> queue;
        public TF ActualElement { get; private set; }
        public HeadedQueue()
        {
            this.queue = new Queue<TS>();
        }
        public void Enqueue(TS element)
        {
            this.queue.Enqueue(element);
        }
        public Boolean IsEmpty()
        {
            return (this.ActualElement == null && this.queue.Count == 0);
        }
        public Boolean HasActualElement()
        {
            return (this.ActualElement != null);
        }
        public Int32 QueuedElementCount { get { return this.queue.Count; } }
        public void Clear()
        {
            this.ActualElement = null;
            this.queue.Clear();
        }
        public Boolean Dequeue(Func<TS, TF> dequeueFunc)
        {
            // On an empty queue the current ActualElement is kept and false is returned.
            if (this.queue.Count == 0) return false;
            // The head is cleared first, so if dequeueFunc throws, the head stays null even though
            // the item has already been removed.
            this.ActualElement = null;
            var dequeuedElement = this.queue.Dequeue();
            this.ActualElement = dequeueFunc(dequeuedElement);
            return true;            
        }
    }
}
