/*
 * Property-name constants Status and Progress, each equal to its field name.
 */
using System;

namespace DradeTra.Model.SensorDetectors
{
	public static class ValueTrackerProperty
	{
		public const string Status = "Status";
		public const string Progress = "Progress";
    }
}
