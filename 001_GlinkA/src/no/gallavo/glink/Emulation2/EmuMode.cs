namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// Emulation modes an emulator can be switched to by the host (setEmuMode).
	/// </summary>
	public enum EmuMode
	{
		/// <summary>Bull VIP7800: a 3270 session on a DPS8 host that sends VIP data.</summary>
		VIP7800
	}
}
