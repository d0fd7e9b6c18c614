/*
 * Event arguments that carry a typed result and an optional exception, both fixed at construction,
 * which only code in this assembly can perform.
 */
using System;

namespace BriteLin.Posterous.API {
    public class EventArgsValue<T> : EventArgs {
        private readonly T m_value;
        private readonly Exception m_exception;
        internal EventArgsValue(T value, Exception exception = null) {
            m_value = value;
            m_exception = exception;
        }

        public T Value { get { return this.m_value; } }

        public Exception Exception { get { return this.m_exception; } }
    }
}
