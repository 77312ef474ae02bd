/*
 * Contract for titled profile dialogs: modifying takes a Main, while selecting takes a GlinkMain
 * and a show flag and returns bool.
 */
using System;
using no.gallavo.glink.api;

namespace no.gallavo.glink.config
{
	public interface UIConfigFactory
	{
		void ModifyProfileDialog(Main gl, Profile p, String title);
		bool SelectProfileDialog(GlinkMain gl, Profile p, String title, bool show);
	}
}
