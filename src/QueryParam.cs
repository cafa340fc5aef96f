/*
 * Carries the filter for one query: the entity and its parent, the entity level, the item
 * direction, a known flag and a start/end time range. Every constructor with parameters chains
 * down to the seven-argument one. The shorter constructors fill the missing values with
 * EntityLevel.None, ItemDirection.None or IsKnown true. Equality and the hash code cover all seven
 * properties.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// The parameters that QueryWorker hands to QueryDB.
    /// </summary>
    public class QueryParam : IEquatable<QueryParam>
    {
        private Entity entity;
        public Entity Entity
        {
            get
            {
                return entity;
            }
            set
            {
                entity = value;
            }
        }

        private Entity parentEntity;
        public Entity ParentEntity
        {
            get
            {
                return parentEntity;
            }
            set
            {
                parentEntity = value;
            }
        }
        
        private EntityLevel entityLevel;
        public EntityLevel EntityLevel
        {
            get
            {
                return entityLevel;
            }
            set
            {
                entityLevel = value;
            }
        }

        private ItemDirection itemDirection;
        public ItemDirection ItemDirection
        {
            get
            {
                return itemDirection;
            }
            set
            {
                itemDirection = value;
            }
        }

        private bool isKnown;
        public bool IsKnown
        {
            get
            {
                return isKnown;
            }
            set
            {
                isKnown = value;
            }
        }

        private DateTime start;
        public DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        private DateTime end;
        public DateTime End
        {
            get
            {
                return end;
            }
            set
            {
                end = value;
            }
        }

        /// <summary>
        /// Leaves every property at its default: both entities null, IsKnown false, and Start and
        /// End at DateTime.MinValue.
        /// </summary>
        public QueryParam()
        {
        }

        // Mailbox Task获得所有类型的数据
        public QueryParam(Entity entity, Entity parentEntity, EntityLevel entityLevel, ItemDirection itemDirection, bool isKnown, DateTime start, DateTime end)
        {
            // Example of the chain: the four-argument overload passes ItemDirection.None and
            // IsKnown true to the six-argument overload that takes IsKnown. That overload adds
            // EntityLevel.None before reaching here.
            Entity = entity;
            ParentEntity = parentEntity;
            EntityLevel = entityLevel;
            ItemDirection = itemDirection;
            IsKnown = isKnown;
            Start = start;
            End = end;
        }

        // Mailbox
        public QueryParam(Entity entity, Entity parentEntity, ItemDirection itemDirection, bool isKnown, DateTime start, DateTime end)
            : this(entity, parentEntity, EntityLevel.None, itemDirection, isKnown, start, end)
        {
        }

        // IM Task
        public QueryParam(Entity entity, Entity parentEntity, ItemDirection itemDirection, DateTime start, DateTime end)
            : this(entity, parentEntity, itemDirection, true, start, end)
        {
        }

        // Trace Task
        public QueryParam(Entity entity, Entity parentEntity, EntityLevel entityLevel, DateTime start, DateTime end)
            : this(entity, parentEntity, entityLevel, ItemDirection.None, true, start, end)
        {
        }

        // Trace Task
        public QueryParam(Entity entity, Entity parentEntity, EntityLevel entityLevel, ItemDirection itemDirection, DateTime start, DateTime end)
            : this(entity, parentEntity, entityLevel, itemDirection, true, start, end)
        {
        }

        // Talk
        public QueryParam(Entity entity, Entity parentEntity, DateTime start, DateTime end)
            : this(entity, parentEntity, ItemDirection.None, true, start, end)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Comparing exact runtime types means an instance of a class derived from QueryParam
            // never equals a plain QueryParam, even when all values match.
            if (obj.GetType() != GetType())
                return false;
            return Equals((QueryParam)obj);
        }

        public bool Equals(QueryParam other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Entity and ParentEntity are compared with ==, which is reference identity unless
            // Entity overloads that operator. Start and End must match to the tick.
            return Entity == other.Entity && ParentEntity == other.ParentEntity && EntityLevel == other.EntityLevel &&
                   ItemDirection == other.ItemDirection && IsKnown == other.IsKnown && Start == other.Start &&
                   End == other.End;
        }

        public override int GetHashCode()
        {
            // unchecked lets each multiplication by 397 wrap around on int overflow instead of
            // throwing, even in a checked build.
            unchecked
            {
                // A null entity counts as 0. All properties are settable and changing one changes
                // the hash, so an instance must not be modified while it is a key in a hash-based
                // collection.
                var hashCode = (Entity != null ? Entity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ParentEntity != null ? ParentEntity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)EntityLevel;
                hashCode = (hashCode * 397) ^ (int)ItemDirection;
                hashCode = (hashCode * 397) ^ IsKnown.GetHashCode();
                hashCode = (hashCode * 397) ^ Start.GetHashCode();
                hashCode = (hashCode * 397) ^ End.GetHashCode();
                return hashCode;
            }
        }
    }
}
