/*
 * Starts both IDs at -1 and both GUIDs at "-", so a new category differs from default zero or null
 * values until a caller assigns real ones.
 */
namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class that represents a category.
    /// </summary>
    public class Category {
        public string locale { get; set; }
        public long categoryID { get; set; }
        public string categoryGUID { get; set; }
        public string name { get; set; }
        public long parentID { get; set; }
        public string parentGUID { get; set; }

        public Category() {
            parentID = -1;
            categoryID = -1;
            categoryGUID = "-";
            parentGUID = "-";
        }
    }
}
