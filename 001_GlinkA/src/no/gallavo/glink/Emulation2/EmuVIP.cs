using StringTable = global::Glink.Internal.StringTable;

namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// Bull VIP7800 (emu.type VIP, 7800): the Bull forms emulator of DKU (same host stream and fields, over TNVIP or
	/// G-Gate) started with the settings of the VIP panel. ComGgate handles its backspace and ETX by the VIP mode.
	/// </summary>
	public class EmuVIP : DkuEmulator
	{
		public override string emuShort()
		{
			return StringTable.GetString2(7321);
		}

		public override string emuLong()
		{
			return Texts.getText(4015);
		}

		internal override void Initialize()
		{
			base.Initialize();
			setRollMode(host.config.emu.vipInitRoll);
			setEchoPlex(host.config.emu.vipInitEcho);
			setTXReturn(host.config.emu.vipTxRetMode);
		}
	}
}
