/*
 * Names which resource changed; the one-argument constructor marks the change manual, while the
 * other lets the caller choose.
 */
using System;
using TransportTypes;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
	public class ResourceArgs : EventArgs
	{
		public ResourceType myType;
		public bool ManualChange;

		public ResourceArgs(ResourceType type)
		{
			this.myType = type;
			this.ManualChange = true;
		}

		public ResourceArgs(ResourceType type, bool manualChange)
		{
			this.myType = type;
			this.ManualChange = manualChange;
		}
	}
}
