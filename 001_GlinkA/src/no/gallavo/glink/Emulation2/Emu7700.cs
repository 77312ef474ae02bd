using StringTable = global::Glink.Internal.StringTable;

namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// Bull VIP7700 (emu.type 7700): the Bull forms emulator of DKU (its panel shares the DKU tab wrap and status
	/// line settings; TerminalScreen frames its fields like DKU's) started with the settings of the VIP 7700 panel.
	/// </summary>
	public class Emu7700 : DkuEmulator
	{
		public override string emuShort()
		{
			return StringTable.GetString2(37672);
		}

		public override string emuLong()
		{
			return Texts.getText(4014);
		}

		internal override void Initialize()
		{
			base.Initialize();
			setRollMode(host.config.emu.vipInitRoll);
		}
	}
}
