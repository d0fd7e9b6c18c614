/*
 * Gives entities an integer Id and value equality based on it. An Id passed to the constructor is
 * kept; otherwise one is drawn from a generator shared by all instances of the same closed generic
 * type. Two objects are equal only when they have the same runtime type, OnCustomEquals accepts
 * the other object, and their Ids match. Derived classes add their own rule and hash part through
 * OnCustomEquals and GetCustomHashCode.
 */
using System;

namespace BriteLin.Posterous.API {
    internal abstract class ObjectWithId<TDerived> :IExtensionInterface , IEquatable<ObjectWithId<TDerived>> where TDerived:class {
        private static SynchronisedSequenceGenerator m_generator = 
            new SynchronisedSequenceGenerator(int.MinValue, GlobalConstants.NEW_OBJECT_ID);

        protected ObjectWithId(int? currentId) {
            if(currentId.HasValue) {
                Id = currentId.Value;
            } else {
                generateId();
            }
        }

        protected ObjectWithId() {
            generateId();
        }

        public int Id { get; internal set; }

        public bool Equals(ObjectWithId<TDerived> other) {
            if(ReferenceEquals(null, other)) {
                return false;
            }
            if(ReferenceEquals(this, other)) {
                return true;
            }
            // The cast gives null when the other object is not a TDerived, and the default
            // OnCustomEquals rejects null.
            if(!OnCustomEquals(other as TDerived)) {
                return false;
            }
            return other.Id.Equals(Id);
        }

        public override bool Equals(object obj) {
            if(ReferenceEquals(null, obj)) {
                return false;
            }
            if(ReferenceEquals(this, obj)) {
                return true;
            }
            if(obj.GetType() != GetType()) {
                return false;
            }
            return Equals((ObjectWithId<TDerived>) obj);
        }

        public override int GetHashCode() {
            int result;
            if(GetCustomHashCode() != 0) {
                // Example: Id 5 with a custom hash of 3 gives 5 ^ 3 = 6. Because Id can be
                // reassigned after creation, the hash changes with it.
                result = Id.GetHashCode() ^ GetCustomHashCode();
            } else {
                result = Id.GetHashCode();
            }
            return result;
        }

        public virtual T GetInterface<T>() where T : class {
            return this as T;
        }

        public static bool operator ==(ObjectWithId<TDerived> left, ObjectWithId<TDerived> right) {
            // Object.Equals handles null on either side before it calls the Equals override.
            return Object.Equals(left, right);
        }

        public static bool operator !=(ObjectWithId<TDerived> left, ObjectWithId<TDerived> right) {
            return !Object.Equals(left, right);
        }


        protected virtual bool OnCustomEquals(TDerived other) {
            if(other == null) {
                return false;
            }
            return true;
        }

        protected virtual int GetCustomHashCode() {
            return 0;
        }


        private void generateId() {
            Id = m_generator.GetNextNumber();
        }
    }
}
