/*
 * Contract to build a Screen of a given logical size and to run numbered commands that report a
 * bool.
 */
using System;
using no.gallavo.glink;

namespace no.gallavo.glink
{
	public interface IGlinkControl
	{
		Screen createScreen(GlinkMain glinkMain, int logicalXmax,int logicalYmax);
		bool internalCommand(int cmd, Object value);
	}
}
