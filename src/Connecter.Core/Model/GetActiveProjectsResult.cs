/*
 * Immutable holders for the list of active Revit projects, each pairing a project name with the
 * Guid of its session; values are set only through the constructors.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Connecter.Model
{
	public class GetActiveProjectsResult
	{
		public IEnumerable<RevitActiveProjectDetails> ActiveProjects { get; private set; }

		public GetActiveProjectsResult(IEnumerable<RevitActiveProjectDetails> activeProjects)
		{
			ActiveProjects = activeProjects;
		}
	}

	public class RevitActiveProjectDetails
	{
		public string ProjectName { get; private set; }
		public Guid SessionGuid { get; private set; }

		public RevitActiveProjectDetails(string projectName, Guid sessionGuid)
		{
			ProjectName = projectName;
			SessionGuid = sessionGuid;
		}
	}
}
