/*
 * Carries the args a module changed, together with one ItemUpdatedType that applies to all of
 * them. Both are fixed at construction. The example's handlers cast to ItemUpdatedEventArgs<Mail>,
 * so those events must be raised with T as Mail.
 */
using System.Collections.Generic;
using PELDEBEX.Client.Framework.Default.Types;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    /// <summary>
    /// The items that a module changed, and what changed in them.
    /// </summary>
    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        private readonly IList<T> args;
        public IList<T> Args
        {
            get
            {
                return args;
            }
        }

        private readonly ItemUpdatedType type;
        public ItemUpdatedType Type
        {
            get
            {
                return type;
            }
        }

        public ItemUpdatedEventArgs(IList<T> args, ItemUpdatedType type)
        {
            this.args = args;
            this.type = type;
        }
    }
}
