/*
 * Exercises ExternalCategory parsing of separator-delimited "id, path" lines and the
 * ExternalCategoryTree that links those categories into parents and children. CreateFromString
 * splits each line on the given separator and trims both parts. It splits the path on " > ", " | "
 * or "/" to get the name and the parent path. Once a category has been added to a tree, its
 * Children are found by matching parent paths or by an explicit ParentID. The last test pins the
 * exact exception messages for lines without an id or a path.
 */
using System;
using System.Linq;
using Quaretix.InShop.Utils.ExternalServicesTools;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class ExternalCategoryTests
    {
        [Fact]
        public void BuildsTreeFromLines()
        {
            var tree = new ExternalCategoryTree();
            // The fourth line pads its path with spaces and the fifth has a non-numeric id and
            // uses " | " inside its path, so trimming and a second path separator are both
            // covered.
            foreach (string line in new[] { "1;Animals", "2;Animals > Pets", "3;Animals > Pets > Dogs", "4; Animals > Farm ", "x;Garden | Tools" })
                tree.Add(ExternalCategory.CreateFromString(line, ';'));

            ExternalCategory animals = tree[0];
            // Farm lands under Animals because its trimmed parent path is "Animals", and children
            // come back in the order they were added.
            Assert.Equal(new[] { "Pets", "Farm" }, animals.Children.Select(c => c.Name));
            Assert.Equal("Dogs", tree[1].Children.Single().Name);
            Assert.Equal("Animals > Pets", tree[2].getParentCategoryPath());
            Assert.Empty(tree[2].Children);
            Assert.Equal("Garden", tree[4].getParentCategoryPath());
            Assert.Equal("Tools", tree[4].Name);
        }

        [Fact]
        public void ReadsIdsPathsAndSeparators()
        {
            // Spaces around both the id and the path are trimmed away before IDIsNumber, Name and
            // the parent path are derived.
            ExternalCategory numeric = ExternalCategory.CreateFromString(" 12 ;  Home/Kitchen/Cups ", ';');
            Assert.True(numeric.IDIsNumber);
            Assert.Equal("12", numeric.ID);
            Assert.Equal("Home/Kitchen/Cups", numeric.Path);
            Assert.Equal("Cups", numeric.Name);
            Assert.Equal("Home/Kitchen", numeric.getParentCategoryPath());

            // The path holds both " > " and "/", and only " > " splits it here, so "Lego/Duplo"
            // stays one name under parent "Toys".
            ExternalCategory text = ExternalCategory.CreateFromString("abc|Toys > Lego/Duplo", '|');
            Assert.False(text.IDIsNumber);
            Assert.Equal("Lego/Duplo", text.Name);
            Assert.Equal("Toys", text.getParentCategoryPath());
            Assert.Equal("Top", ExternalCategory.getLastCategoryName("Top"));
            // A path with one level has an empty parent path rather than null.
            Assert.Equal(string.Empty, new ExternalCategory("1", "Top", "Top").getParentCategoryPath());

            ExternalCategory noPath = ExternalCategory.CreateFromString("abc;", ';');
            Assert.Equal(string.Empty, noPath.Path);
        }

        [Fact]
        public void ChildrenByParentId()
        {
            var tree = new ExternalCategoryTree();
            var root = new ExternalCategory("10", "Root", "Root");
            // The child's own path names another parent, but ParentID "10" still puts it under
            // Root, while "Root > Stranger" stays out because its ParentID is "99", so a set
            // ParentID decides over the path.
            var child = new ExternalCategory("11", "Child", "Elsewhere > Child") { ParentID = "10" };
            var stranger = new ExternalCategory("12", "Stranger", "Root > Stranger") { ParentID = "99" };
            tree.Add(root);
            tree.Add(child);
            tree.Add(stranger);

            Assert.Same(tree, child.Tree);
            Assert.Equal(new[] { child }, root.Children);
        }

        [Fact]
        public void RejectsBadLinesAndCategoriesWithoutTree()
        {
            // A missing separator counts as a missing id, the same as an empty or whitespace-only
            // id.
            Assert.Equal("id of category missing", Assert.Throws<Exception>(() => ExternalCategory.CreateFromString(";Animals", ';')).Message);
            Assert.Equal("id of category missing", Assert.Throws<Exception>(() => ExternalCategory.CreateFromString("Animals", ';')).Message);
            Assert.Equal("id of category missing", Assert.Throws<Exception>(() => ExternalCategory.CreateFromString("  ;Animals", ';')).Message);
            Assert.Equal("category path missing", Assert.Throws<Exception>(() => ExternalCategory.CreateFromString("5; ", ';')).Message);
            // An empty line reports both parts missing in one message.
            Assert.Equal("id and category path missing", Assert.Throws<Exception>(() => ExternalCategory.CreateFromString("", ';')).Message);
            // Children needs the Tree that Add sets, so a category never added to a tree throws
            // instead of returning an empty list.
            Assert.Throws<ArgumentNullException>(() => new ExternalCategory("1", "A", "A").Children);
        }
    }
}
