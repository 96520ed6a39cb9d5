/*
 * Distinguishes read-only from read-and-write database access for operation contexts.
 */
using System.Data.Entity;
using Connecter.DataAccess;
using System.ComponentModel.Composition;

namespace Connecter.Teamwork.DataAccess
{
	enum DatabaseAccessMode
	{
		Read,
		ReadWrite
	}
}
