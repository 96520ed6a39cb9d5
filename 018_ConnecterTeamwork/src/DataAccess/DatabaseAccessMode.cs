using System.Data.Entity;
using Connecter.DataAccess;
using System.ComponentModel.Composition;
using Connecter.DataAccess.PlatformImpl;

namespace Connecter.Teamwork.DataAccess
{
	/// <summary>
	/// How a workspace context opens its database.
	/// </summary>
	enum DatabaseAccessMode
	{
		Read,
		ReadWrite
	}
}
