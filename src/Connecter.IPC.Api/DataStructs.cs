/*
 * Holds the data returned by the item-info call. ItemInfoResult pairs a status code with an
 * optional ItemInfo, which carries a path, a description and an array of CategoryInfo entries.
 * Each type has a parameterless constructor and public settable properties.
 */
namespace Connecter.IPC.Api
{
    public class ItemInfoResult
    {
        #region Public members

        /// <summary>
        /// Zero when the parameterless constructor is used. ConnecterApi's error paths fill it from
        /// ErrorCodes.
        /// </summary>
        public int StatusCode { get; set; }
        public ItemInfo ItemInfo { get; set; } 

        #endregion

        #region ctor

        public ItemInfoResult() { }

        /// <summary>
        /// Error-only result: ItemInfo stays null, as in every error result ConnecterApi returns.
        /// </summary>
        public ItemInfoResult(int code)
            : this(code, null) { }

        public ItemInfoResult(int statusCode, ItemInfo itemInfo)
        {
            StatusCode = statusCode;
            ItemInfo = itemInfo;
        } 

        #endregion
    }

    public class ItemInfo
    {
        #region Public members

        public string FullPath { get; set; }
        public string Description { get; set; }
        public CategoryInfo[] Categories { get; set; }

        #endregion

        #region ctor

        public ItemInfo()
        {
            // Starts as an empty array rather than null, so Categories can be looped over without
            // a check. The three-argument constructor stores whatever it is given, null included.
            Categories = new CategoryInfo[] {};
        }

        public ItemInfo(string fullPath, string description)
            : this(fullPath, description, new CategoryInfo[] {}) { }

        public ItemInfo(string fullPath, string description, CategoryInfo[] categories)
        {
            FullPath = fullPath;
            Description = description;
            Categories = categories;
        }

        public override string ToString()
        {
            // Example: path "a/b" and description "Item" give "a/b", a newline, then "Item".
            // Categories are left out.
            return string.Format("{0}\n{1}", FullPath, Description);
        } 

        #endregion
    }

    public class CategoryInfo
    {
        #region Public members

        public string Guid { get; set; }
        public string Name { get; set; }

        #endregion

        #region ctor

        public CategoryInfo() { }

        public CategoryInfo(string guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public override string ToString()
        {
            // Joins Guid and Name with one space. A null part formats as empty text.
            return string.Format("{0} {1}", Guid, Name);
        } 

        #endregion
    }
}
