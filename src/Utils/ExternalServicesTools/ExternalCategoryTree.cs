using System.Collections.Generic;

namespace Quaretix.InShop.Utils.ExternalServicesTools
{
    /// <summary>
    /// The categories of one external service; each category added knows its tree, so that it can
    /// list its children.
    /// </summary>
    public class ExternalCategoryTree : List<ExternalCategory>
    {
        public new void Add(ExternalCategory category)
        {
            category.Tree = this;
            base.Add(category);
        }

        /// <summary>
        /// The categories whose ParentID is the category's ID or, where ParentID is empty, whose
        /// parent path is the category's Path.
        /// </summary>
        public List<ExternalCategory> getChildItems(ExternalCategory category)
        {
            return FindAll(c => string.IsNullOrEmpty(c.ParentID)
                ? c.getParentCategoryPath() == category.Path
                : c.ParentID == category.ID);
        }
    }
}
