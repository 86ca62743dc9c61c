/*
 * Represents one category from an external source as an ID, a separator-delimited path and a name
 * taken from that path's last segment. CreateFromString parses a line made of an id, a separator
 * and a path. The path helpers split on '>' or '|' and fall back to '/' only when neither occurs.
 * Children are looked up through Tree, so Tree must be set before they are read.
 */
using System;
using System.Collections.Generic;

namespace Quaretix.InShop.Utils.ExternalServicesTools
{
    public class ExternalCategory
    {
        /// <summary>
        /// True only when CreateFromString parsed the ID as an int; the public constructor leaves
        /// it false.
        /// </summary>
        public bool IDIsNumber { get; private set; }

        public string ID { get; private set; }
        
		public string ParentID { get; set; }

        public string Path { get; set; }

        public string Name { get; private set; }

        /// <summary>
        /// Defaults to true, so a category stays assignable until IsAssignable is cleared.
        /// </summary>
        bool _isAssignable = true;

        public ExternalCategoryTree Tree { get; set; }

        /// <summary>
        /// Used by CreateFromString, which fills the private setters itself.
        /// </summary>
        ExternalCategory()
        {
        }

        public ExternalCategory(string id, string name, string path)
        {
            ID = id;
            Name = name;
            Path = path;
        }

        /// <summary>
        /// The separator must come after at least one character. A numeric ID needs a non-empty
        /// path, while a non-numeric ID accepts an empty one. With '=' as separator, " 12 = Home
        /// &gt; Garden " gives ID "12", Path "Home &gt; Garden", Name "Garden" and IDIsNumber true.
        /// </summary>
        public static ExternalCategory CreateFromString(string line, char idSep)
        {
            if (!string.IsNullOrEmpty(line))
            {
				int idSepIndex = line.IndexOf(idSep);
				if (idSepIndex > 0)
				{
					ExternalCategory category = new ExternalCategory();

					string idAsString =line.Substring(0, idSepIndex);
					string nameAsString = line.Substring(idSepIndex + 1);
					idAsString = idAsString.Trim();
					nameAsString = nameAsString.Trim();

					if (string.IsNullOrEmpty(idAsString))
						throw new Exception("id of category missing");

					int idAsInt;
					if (int.TryParse(idAsString, out idAsInt))
					{
						category.ID = idAsString;
						if (string.IsNullOrEmpty(nameAsString))
							throw new Exception("category path missing");
						category.Path = nameAsString;
						category.IDIsNumber = true;
					}
					else
					{
						category.ID = idAsString;
						category.Path = nameAsString;
						category.IDIsNumber = false;
					}

					category.Name = getLastCategoryName(category.Path);

					return category;
				}
				else
					throw new Exception("id of category missing");
            }
            else
                throw new Exception("id and category path missing");
        }

        public static string getLastCategoryName(string path)
        {
            // '>' and '|' win over '/', so "Home > Garden / Tools" yields "Garden / Tools", while
            // "Books/Fiction" yields "Fiction". A path with no separator is returned whole and
            // untrimmed.
            int separatorIndex = path.LastIndexOfAny(new char[] { '>', '|' });
            if (separatorIndex < 0) separatorIndex = path.LastIndexOf('/');
            if (separatorIndex >= 0)
            {
                string lastCategoryName = path.Substring(separatorIndex + 1).Trim();
                return lastCategoryName;
            }
            else
                return path;
        }

        public string getParentCategoryPath()
        {
            // Uses the same separator precedence as getLastCategoryName: "Home > Garden" gives
            // "Home", and a single-level path gives an empty string.
            int separatorIndex = Path.LastIndexOfAny(new char[] { '>', '|' });
            if (separatorIndex < 0) separatorIndex = Path.LastIndexOf('/');
            if (separatorIndex >= 0)
            {
                string parentCategoryPath = Path.Substring(0, separatorIndex).Trim();
                return parentCategoryPath;
            }
            else
                return string.Empty;
        }

        public List<ExternalCategory> Children
        {
            get
            {
                // Throws ArgumentNullException when no Tree is set, passing the message as the
                // parameter name.
                if (this.Tree != null)
                {
                    return Tree.getChildItems(this);
                }
                else
                    throw new ArgumentNullException("Category is not associated with tree");
            }
        }

        public bool IsAssignable
        {
            get
            {
                return _isAssignable;
            }
            set
            {
                _isAssignable = value;
            }
        }

    }
}
