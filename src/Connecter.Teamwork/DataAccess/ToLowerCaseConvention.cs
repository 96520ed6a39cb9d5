/*
 * EF6 store-model convention that lowercases every column and table name using the current
 * culture; for example, "ApplicationGuid" becomes "applicationguid".
 */
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;


namespace Connecter.Teamwork.DataAccess
{

	internal class ToLowerCaseConvention : IStoreModelConvention<EdmProperty>, IStoreModelConvention<EntitySet>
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
