/*
 * A blocking queue with priorities and limits, shared between producer and consumer threads. One
 * mutex guards every queue, the item count and the last produced value. A consumer takes the mutex
 * and, when the count is above minResources, dequeues from the first non-empty queue. Otherwise it
 * waits on the consumer event and tries again. A producer waits on the room event while the count
 * is above maxResources, then enqueues at its clamped priority and signals consumers.
 */
using System.Collections.Generic;
using System.Threading;

namespace Scanner.Util
{
    /// <summary>
    /// Queue array index 0 is drained first, so lower numbers mean higher priority. An
    /// auto-reset event wakes waiting consumers and a manual-reset event wakes waiting producers.
    /// </summary>
    public class ConsumerProducer<T> {
        /// <summary>
        /// Zero means no limit. Otherwise an item is admitted while the count is at most this
        /// value, so a value of 2 still admits a third item.
        /// </summary>
        private int m_maxResources;
        /// <summary>
        /// Items are taken only while the count is strictly above this value. With 1, the last
        /// queued item is never handed out.
        /// </summary>
        private int m_minResources; 
        private Queue<T>[] m_sortedQueues;
        private T m_valueToReturnOnTimeout;
        private T m_lastProduced;
        /// <summary>
        /// Total items across all priority queues. It changes only while the mutex is held.
        /// </summary>
        private int m_count;
        /// <summary>
        /// Also the index of the last queue, so a value of 3 gives queues 0 through 3.
        /// </summary>
        private byte m_minPriority;
        
        /// <summary>
        /// Starts signaled, so a consumer's first wait returns at once and rechecks the queues.
        /// </summary>
        private AutoResetEvent m_event = new AutoResetEvent(true);
        private ManualResetEvent m_roomEvent = new ManualResetEvent(true);
        private Mutex m_mutex = new Mutex();
        
        public ConsumerProducer(T valueToReturnOnTimeout, byte minPriority) {
            m_valueToReturnOnTimeout  = valueToReturnOnTimeout;
            m_minPriority = minPriority;
            m_sortedQueues = new Queue<T>[m_minPriority + 1];
            for (int i = 0; i <= m_minPriority; i++) {
                m_sortedQueues[i] = new Queue<T>();
            }
        }
        public ConsumerProducer(T valueToReturnOnTimeout): this(valueToReturnOnTimeout, 0)
        {
        }

        public int maxResources
        {
            get { return m_maxResources; }
            set { m_maxResources = value; }
        }

        public int minResources
        {
            get { return m_minResources; }
            set { m_minResources = value; }
        }

        public byte MinPriority { get { return m_minPriority; } }

        public bool consume(out T resource, int timeout) {
            // Whenever false is returned, the caller receives the timeout value.
            resource = m_valueToReturnOnTimeout;

            while (true) { 
                // The timeout applies to each wait separately, so one call can block for longer
                // than timeout in total.
                if (!m_mutex.WaitOne(timeout, false)) {
                    return false;
                }
                if (m_minResources < m_count)
                {
                    foreach (Queue<T> queue in m_sortedQueues)
                    {
                        if (queue.Count > 0)
                        {                            
                            resource = queue.Dequeue();
                            m_count--;
                            // Wakes another consumer for any item left, and a producer that
                            // may be waiting for room.
                            m_event.Set();
                            m_roomEvent.Set();
                            m_mutex.ReleaseMutex();
                            return true;
                        }
                    }
                }
                m_mutex.ReleaseMutex();
                // A wake with nothing to take loops back to recheck and wait again.
                if (!m_event.WaitOne(timeout, false))
                {
                    return false;
                } 
            }
        }

        public void produce(T resource) {
            // Without a priority, the item goes to the lowest-priority queue.
            produce(resource, m_minPriority);
        }

        public void produce(T resource, byte priority) {
            bool res = false;
            // A priority that is out of range is clamped to the lowest priority instead of
            // rejected.
            if (priority > MinPriority)
            {
                priority = MinPriority;
            }
            do {
                m_mutex.WaitOne();
                if (m_maxResources == 0)
                {
                    res = true;
                }
                else
                {
                    res = (m_count <= m_maxResources);
                }
                if (res)
                {
                    m_lastProduced = resource;
                    m_sortedQueues[priority].Enqueue(resource);
                    m_count++;
                    m_event.Set();
                    m_mutex.ReleaseMutex();
                    break;
                }
                // The reset happens before the mutex is released, so a consumer's Set issued after
                // that release is not lost. This wait has no timeout.
                m_roomEvent.Reset();
                m_mutex.ReleaseMutex();
                m_roomEvent.WaitOne();
            } while (true);
        }
        public T GetLastElement()
        {
            m_mutex.WaitOne();
            // This stays the most recently produced item even after it is consumed, and is
            // default(T) before any produce.
            T last = m_lastProduced;
            m_mutex.ReleaseMutex();
            return last;
        }
    }
}
