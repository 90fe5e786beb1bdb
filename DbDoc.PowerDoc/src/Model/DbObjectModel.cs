using System.Collections.ObjectModel;
using DbDoc.BusinessObjects;

namespace DbDoc.PowerDoc.Model
{
    /// <summary>
    /// Tree node: a group such as "Tables" when built empty, otherwise one documented object with
    /// a node for each of its children, so a table shows its columns.
    /// </summary>
    public class DbObjectModel
    {
        public DbObjectModel()
        {
            Children = new ObservableCollection<DbObjectModel>();
        }

        public DbObjectModel(DbObject dbObject) : this()
        {
            UnderlyingDbObject = dbObject;
            Name = dbObject.Name;
            if (dbObject.Children != null)
            {
                foreach (var child in dbObject.Children)
                {
                    Children.Add(new DbObjectModel(child) { Parent = this });
                }
            }
        }

        public string Name { get; set; }

        public DbObjectModel Parent { get; set; }

        public ObservableCollection<DbObjectModel> Children { get; set; }

        public DbObject UnderlyingDbObject { get; set; }
    }
}
