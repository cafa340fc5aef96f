/*
 * Holds the items to delete and the entity level they belong to, as two plain get/set properties.
 */
using PELDEBEX.ServerCluster.Object;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.BaseWorker;

namespace PELDEBEX.Library.BaseWorker
{
    public class DeleteParam<T> where T : IBaseWorkerArgs
    {
        /// <summary>
        /// Neither setter checks its value, so Args may be null or empty.
        /// </summary>
        private IList<T> args;
        public IList<T> Args
        {
            get
            {
                return args;
            }
            set
            {
                args = value;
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
    }
}
