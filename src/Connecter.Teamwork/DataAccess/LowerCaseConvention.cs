/*
 * Entity Framework store-model convention that lowercases every column name and every table name
 * in the generated storage model, so all mapped database identifiers are lowercase.
 */
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Metadata.Edm;

namespace Connecter.Teamwork.DataAccess
{
    class LowerCaseConvention : IStoreModelConvention<EdmProperty>, IStoreModelConvention<EntitySet>
    {
        public void Apply(EdmProperty property, DbModel model)
        {
            property.Name = property.Name.ToLower();
        }

        public void Apply(EntitySet item, DbModel model)
        {
            item.Table = item.Table.ToLower();
        }
    }
}
