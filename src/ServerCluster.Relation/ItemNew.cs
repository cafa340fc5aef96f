/*
 * Carries one item's id, type, direction and user, plus its known, read and removed flags. Each is
 * a plain read-write property with no checks, so a caller sets only the fields its request needs.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    /// <summary>
    /// The state of one item as a request sends it to the server.
    /// </summary>
    public class ItemNew
    {
        private Guid itemId;
        public Guid ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
            }
        }

        /// <summary>
        /// Left unset, this is Mail and Direction is None, the first member of each enum; the Guids
        /// default to Guid.Empty and the flags to false.
        /// </summary>
        private ItemType itemType;
        public ItemType ItemType
        {
            get
            {
                return itemType;
            }
            set
            {
                itemType = value;
            }
        }

        private ItemDirection direction;
        public ItemDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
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

        private bool isRead;
        public bool IsRead
        {
            get
            {
                return isRead;
            }
            set
            {
                isRead = value;
            }
        }

        /// <summary>
        /// Each property just stores and returns its backing field; setting one raises nothing and
        /// changes no other.
        /// </summary>
        private bool isRemoved;
        public bool IsRemoved
        {
            get
            {
                return isRemoved;
            }
            set
            {
                isRemoved = value;
            }
        }

        private Guid userId;
        public Guid UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
    }
}
