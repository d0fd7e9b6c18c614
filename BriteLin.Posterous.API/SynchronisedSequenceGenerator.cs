using System;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Hands out the numbers from start up to, not including, end, one at a time to any thread.
    /// </summary>
    internal class SynchronisedSequenceGenerator {
        private readonly object m_lockRoot = new object();
        private readonly int m_end;
        private int m_next;

        public SynchronisedSequenceGenerator(int start, int end) {
            m_next = start;
            m_end = end;
        }

        public int GetNextNumber() {
            lock(m_lockRoot) {
                if(m_next >= m_end) {
                    throw new InvalidOperationException(GlobalConstants.SEQUENCE_EXHAUSTED_EX);
                }
                return m_next++;
            }
        }
    }
}
