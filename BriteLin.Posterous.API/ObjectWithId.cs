/*
 * Gives entities equality by identity: two instances are equal when they have the same runtime
 * type, pass the derived OnCustomEquals check and share the same Id. Instances built without an id
 * take the next number from a static sequence generator started at int.MinValue. Derived classes
 * can add fields to equality through OnCustomEquals and GetCustomHashCode, and the hash code mixes
 * the custom part with the Id.
 */
using System;

namespace BriteLin.Posterous.API
{
    /// <summary>
    /// Base class for object that should behave like entities regarding their identity.
    /// </summary>
    /// <typeparam name="TDerived">Type of the derived for checked cast for <see cref="OnCustomEquals"/></typeparam>
    internal abstract class ObjectWithId<TDerived>:IExtensionInterface, IEquatable<ObjectWithId<TDerived>>
        where TDerived:class
    {
        protected ObjectWithId(int? currentId)
        {
            // A given id is kept as is; only a missing id draws a number from the generator.
            if(currentId.HasValue)
            {
                Id = currentId.Value;
            }
            else
            {
                generateId();
            }
        }

        protected ObjectWithId()
        {
            generateId();
        }
        #region IGenericPosterousEntity

        public int Id { get; internal set; }

        #endregion

        #region IEquatable<IGenericPosterousEntity> Members

        public bool Equals(ObjectWithId<TDerived> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The as-cast yields null when other is not a TDerived, and the default OnCustomEquals
            // then returns false.
            if (!OnCustomEquals(other as TDerived))
            {
                return false;
            }
            return other.Id.Equals(Id);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so a base and a derived instance with the same
            // Id are never equal.
            if (obj.GetType()!=GetType())
            {
                return false;
            }
            return Equals((ObjectWithId<TDerived>) obj);
        }

        public override int GetHashCode()
        {
            int customHashCodePart = GetCustomHashCode();
            // A custom part of zero leaves the plain Id hash; otherwise the two are XORed, e.g. Id
            // 5 with custom part 3 gives 5 ^ 3 = 6.
            return customHashCodePart == 0
                       ? Id.GetHashCode()
                       : Id.GetHashCode() ^ customHashCodePart;
        }

        #region IGenericPosterousEntity implementation

        /// <summary>
        /// A static field in a generic class, so each closed TDerived type has its own generator
        /// and its own sequence of numbers.
        /// </summary>
        private static SynchronisedSequenceGenerator m_generator =
            new SynchronisedSequenceGenerator(int.MinValue, GlobalConstants.NEW_OBJECT_ID);

        

        private void generateId()
        {
            Id = m_generator.GetNextNumber();
        }
        #endregion


        #region IExtensionInterface
        public virtual T GetInterface<T>() where T : class
        {
            return this as T;
        }
        #endregion

        public static bool operator ==(ObjectWithId<TDerived> left, ObjectWithId<TDerived> right)
        {
            // The static object.Equals handles null on either side before calling the overridden
            // Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(ObjectWithId<TDerived> left, ObjectWithId<TDerived> right)
        {
            return !Equals(left, right);
        }


        protected virtual bool OnCustomEquals(TDerived other)
        {
            if (other == null)
            {
                return false;
            }
            return true;
        }

        protected virtual int GetCustomHashCode()
        {
            return 0;
        }

  }
}
