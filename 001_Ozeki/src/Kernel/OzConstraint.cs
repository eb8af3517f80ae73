namespace Ozeki
{
    /// <summary>
    /// A rule that an item manager asks before it takes, changes or drops an item. ToString gives
    /// the text shown when the rule refuses.
    /// </summary>
    public abstract class OzConstraint<T> where T : OzManagedItem
    {
        /// <summary>
        /// The manager the rule was added to.
        /// </summary>
        public OzItemManager<T> ItemManager { get; internal set; }

        public virtual bool Add(T item)
        {
            return true;
        }

        public virtual bool Remove(T item)
        {
            return true;
        }

        public virtual bool Update(T item)
        {
            return true;
        }
    }
}
