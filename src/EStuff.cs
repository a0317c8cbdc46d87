using System;

namespace EWalletAsm
{
    /// <summary>
    /// One field of a record. ItemGuid stays with the field through copies and saves.
    /// </summary>
    public class EStuff
    {
        private string _name;
        private string _value;
        private Guid _itemGuid;

        #region Constructor
        /// <summary>
        /// An empty field with a new ItemGuid, made by the details page's new row.
        /// </summary>
        public EStuff()
            : this("", "", Guid.NewGuid())
        {
        }
        public EStuff(string name, string value, Guid itemGuid)
        {
            _name = name;
            _value = value;
            _itemGuid = itemGuid;
        }
        #endregion

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public Guid ItemGuid
        {
            get { return _itemGuid; }
        }
    }
}
