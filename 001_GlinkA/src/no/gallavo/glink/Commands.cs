using System.Collections;
using no.gallavo.glink.com;

namespace no.gallavo.glink
{
	/// <summary>
	/// The command table: one Command per id (the ids of toolbar, menu, keys, hotspots, macros and GlinkApi;
	/// their names are Texts.getCommandName(id)). Ids without a command of their own are emulator action keys.
	/// </summary>
	public class Commands
	{
		private const int CMD_COPY = 8;
		private const int CMD_PASTE = 9;
		private const int CMD_DISCONNECT = 13;
		private const int CMD_CONNECT = 14;
		private const int CMD_BREAK = 15;
		private const int CMD_TOGGLECONNECT = 44;
		private const int CMD_MARKRECT = 119;
		private const int CMD_EXIT = 191;
		private const int MACRO_FIRST = 129;
		private const int MACRO_LAST = 188;

		// create rights of LogonObject group 0-5 (host, emulation, keyboard, screen, printer, toolbar profiles):
		// new, delete and copy of that profile type
		public const int CMD_DM = 79;
		public const int CMD_DML = 81;
		public const int CMD_DMCL = 82;
		public const int CMD_GA = 83;
		public const int CMD_GAL = 85;
		public const int CMD_GACL = 86;
		public const int CMD_IA = 91;
		public const int CMD_IAL = 93;
		public const int CMD_IACL = 94;
		public const int CMD_TA = 95;
		public const int CMD_TAL = 97;
		public const int CMD_TACL = 98;
		public const int CMD_RA = 99;
		public const int CMD_RAL = 101;
		public const int CMD_RACL = 102;
		public const int CMD_VA = 103;
		public const int CMD_VAL = 105;
		public const int CMD_VACL = 106;
		public const int CMD_LDDBG = 115;
		public const int CMD_GS = 116;
		public const int CMD_GP = 117;
		public const int CMD_GPAUSE = 118;

		/// <summary>Toggle of the session trace.</summary>
		public readonly int DEBUG = 114;

		public Command[] commands = new Command[198];

		private GlinkMain glmain;

		public Commands(GlinkMain glmain)
		{
			this.glmain = glmain;
			for (int i = 0; i < commands.Length; i++)
			{
				commands[i] = new Command(this, i);
			}
			int[] granted = { CMD_DM, CMD_DML, CMD_DMCL, CMD_GA, CMD_GAL, CMD_GACL, CMD_IA, CMD_IAL, CMD_IACL, CMD_TA, CMD_TAL, CMD_TACL,
				CMD_RA, CMD_RAL, CMD_RACL, CMD_VA, CMD_VAL, CMD_VACL, CMD_LDDBG, CMD_GS, CMD_GP, CMD_GPAUSE };
			foreach (int i in granted)
			{
				commands[i].setAllowed(false); // until LogonObject.setup grants it
			}
		}

		internal void execute(int id, bool flag)
		{
			Com com = glmain.com;
			if (id == CMD_TOGGLECONNECT && (com == null || !com.isComGoing()))
			{
				id = CMD_CONNECT; // while connected 44 is the Enter key (GlinkControl.executeCommand, RecordMacro.recordFunction)
			}
			switch (id)
			{
				case CMD_COPY:
					glmain.screen.doCopy();
					break;
				case CMD_PASTE:
					glmain.screen.doPaste();
					break;
				case CMD_DISCONNECT:
					if (com != null)
						com.comStop();
					break;
				case CMD_CONNECT:
					connect();
					break;
				case CMD_BREAK:
					if (com != null && com.isComGoing())
						com.comSendBreak();
					break;
				case 110: // sound, key click, notification: set by the UI (GlinkControl.setSound)
				case 111:
				case 113:
					if (glmain.glinkControl != null)
						glmain.glinkControl.internalCommand(107, id == 110 ? 0 : id == 111 ? 1 : 3);
					break;
				case CMD_MARKRECT:
					glmain.config.screen.markRectangles = !glmain.config.screen.markRectangles;
					commands[id].setToggled(glmain.config.screen.markRectangles);
					break;
				case CMD_EXIT:
					if (glmain.glinkControl != null)
						glmain.glinkControl.internalCommand(106, id); // the UI's exit: disconnect, stop painting, terminate
					else
						glmain.terminate(string.Empty, true);
					break;
				default:
					if (id == DEBUG)
					{
						if (glmain.isDebugging())
							glmain.debugOff();
						else
							glmain.debugOn();
					}
					else if (id >= MACRO_FIRST && id <= MACRO_LAST)
					{
						if (glmain.emu != null)
							glmain.emu.processMacro(id - MACRO_FIRST);
					}
					else if ((id >= 72 && id <= 106) || id == 112 || (id >= CMD_LDDBG && id <= CMD_GPAUSE))
					{
						// user/profile administration, keyboard settings, debug load and scripts: no action of
						// their own here (the Android UI has its own screens; scripts are not built in)
					}
					else if (glmain.emu != null)
					{
						glmain.emu.actionKey(id, flag);
					}
					break;
			}
		}

		/// <summary>
		/// Connect the session chosen last (dlgBase.sessionName): the running one again, or another one.
		/// </summary>
		private void connect()
		{
			Com com = glmain.com;
			if (glmain.config == null || com == null)
				return;
			string name = glmain.dlgBase != null ? glmain.dlgBase.sessionName : null;
			if (name == null || name.Equals(glmain.config.getName()))
			{
				com.comRestart();
				return;
			}
			com.comStop();
			glmain.setupConfig(name);
			Com.comStart(glmain);
			if (glmain.debug != null)
				glmain.debug.setEbcdicFlag(glmain.emu);
		}
	}

	/// <summary>
	/// One entry of the command table: its values (the database or profile it works on), allowed and toggled state.
	/// </summary>
	public class Command
	{
		private Commands owner;
		private int id;
		private Hashtable values = new Hashtable();
		private bool allowed = true;
		private bool toggled;

		public Command(Commands owner, int id)
		{
			this.owner = owner;
			this.id = id;
		}

		public void putValue(object key, object value)
		{
			values[key] = value;
		}

		public object getValue(object key)
		{
			return values[key];
		}

		public void setAllowed(bool allowed)
		{
			this.allowed = allowed;
		}

		public void setToggled(bool toggled)
		{
			this.toggled = toggled;
		}

		public void actionPerformed()
		{
			doAction(id, false);
		}

		public void doAction(int id, bool flag)
		{
			if (allowed)
				owner.execute(id, flag);
		}
	}
}
