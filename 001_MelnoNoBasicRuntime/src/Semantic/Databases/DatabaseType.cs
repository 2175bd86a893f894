/*
 * Flags naming database kinds; Basic and Semantic combine as 3.
 */
using System;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace MelnoNo.BasicRuntime.Semantic.Databases
{
	[Flags]
	public enum DatabaseType
	{
		None = 0,
		Basic = 1,
		Semantic = 2
	}
}
