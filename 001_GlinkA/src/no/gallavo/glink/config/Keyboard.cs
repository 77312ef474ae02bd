/*
 * Holds a keyboard profile: option definitions shared by every instance, a list of default
 * key-to-command mappings built for a given device type, and a reverse table from key codes to
 * numbered commands. setDefaultMappings fills the mappings list through addMapping, and
 * getCommandNumber looks command names up in that list. String values stored under keys of the
 * form keyboard_<number> go through the setValue override. That override calls addKeyCode before
 * the base profile stores the value, so each key code points to at most one command. getCommand
 * and getKey then answer both directions of that binding, and macros are read and written as
 * ordinary profile values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using Glink.Internal;

namespace no.gallavo.glink.config {
    public class Keyboard : Profile {
        public bool typeAheadMode;
        public bool xmtAlways;
        public int altInput;
        /// <summary>
        /// getMacro and setMacro read and write profile values under keyboard_macro keys, not these
        /// fields.
        /// </summary>
        public String macro1;
        public String macro2;
        public String macro3;
        public String macro4;
        public String macro5;
        public String macro6;
        public String macro7;
        public String macro8;
        public String macro9;
        public String macro10;
        public String macro11;
        public String macro12;
        public String macro13;
        public String macro14;
        public String macro15;
        public String macro16;
        public String macro17;
        public String macro18;
        public String macro19;
        public String macro20;

        // data structures to make these values easier to get to than using Profile.values
        public Hashtable keysToCommands;
        /// <summary>
        /// Each entry is {key code as decimal text, command name, hint or null}, in the order
        /// setDefaultMappings added them; the same key code may appear more than once.
        /// keysToCommands is the separate reverse table, mapping a key code string to a boxed int
        /// command number.
        /// </summary>
        public List<String[]> mappings;

        /// <summary>
        /// The static option table is built only when keyboardOptions is still null, so only the
        /// first construction pays for it and later instances reuse the same table.
        /// </summary>
        public Keyboard(String name) :
            base(name) {
            //keyboard configuration:
            if (keyboardOptions == null) {
                //the hashtable is shared among all Keyboard instances
                keyboardOptions = new Hashtable(keyboardOptionNames.Length);
                for (int i = 0; i < keyboardOptionNames.Length; i++) {
                    // Rows are keyed by their first element in lower case; Hashtable.Add throws on
                    // a repeated key, so option names must stay unique ignoring case.
                    keyboardOptions.Add(keyboardOptionNames[i][0].ToLower(), keyboardOptionNames[i]);
                }
            }
            // options refers to the shared static table, so every Keyboard instance sees the same
            // option definitions.
            options = keyboardOptions;

            // 198 is only an initial capacity; the table grows as addKeyCode adds entries.
            keysToCommands = new Hashtable(198);
            mappings = new List<string[]>();
        }

        /// <summary>
        /// Each row starts with an option name, which becomes the lookup key in keyboardOptions;
        /// rows differ in length, so code reading them must not assume a fixed width.
        /// </summary>
        public static String[][] keyboardOptionNames =  { 
            new String[] {"Text",     "-",    null,  "Text", "Current"},
            new String[] {"Numeric",  "-",    null,  "Numeric", "Current"},
            new String[] {StringTable.GetString2(49954), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(49989), null},
            new String[] {"keyboard_dpad1", StringTable.GetString2(8128), null, null},
            new String[] {"keyboard_dpad2", StringTable.GetString2(8128), null, null},
            new String[] {"keyboard_dpad3", StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50008), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50039), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50070), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50101), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50132), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50163), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50194), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50227), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50260), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50293), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50326), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50359), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50392), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50425), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50458), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50491), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50524), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50557), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50590), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50623), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50656), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50689), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50722), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50755), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50788), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50821), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50854), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50887), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50920), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50953), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(50986), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51019), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51052), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51085), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51118), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51151), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51184), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51217), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51250), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51283), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51316), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51349), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51382), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51415), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51448), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51481), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51514), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51547), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51580), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51613), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51646), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51679), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51712), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51745), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51778), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51811), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(51844), StringTable.GetString2(8128), null, null},
            new String[] {StringTable.GetString2(44405), StringTable.GetString2(8128), null, StringTable.GetString2(51877)},
            new String[] {StringTable.GetString2(44414), StringTable.GetString2(8128), null, StringTable.GetString2(51886)}
        };

        public static Hashtable keyboardOptions = null;

        //------------------------------------------- overrides
        public String getHelpName() {
            return "keyboard.htm";
        }

        public void setToDefaults() {
            base.setToDefaults();
        }
        //--------------------

        public void setDefaultMappings(String type) {
            // device is true for either of two type strings and tablet for a third; later steps
            // pick key numbers and hints from these two flags.
            bool device = (type.Equals(StringTable.GetString2(1296)) || type.Equals(StringTable.GetString2(1287)));
            bool tablet = type.Equals(StringTable.GetString2(5857));

            addMapping(51, "keyboard_ctrl");
            addMapping(52, "keyboard_alt");
            addMapping(53, "keyboard_insert");
            addMapping(54, "keyboard_unknown");
            addMapping(197, "keyboard_caps_lock", "Keyboard Lock");
            // Keys 45 and 46 are added again in the tablet branch below; both entries stay in the
            // list, and getCommandNumber matches by name, so neither hides the other.
            addMapping(45, "Enter insert", "Enter Insert\nCapsure Wait");
            addMapping(46, "Enter test loose", "Enter Test Loose\nSend AB after next end of message");

            // i is reused below as the loop counter for the function-key loops.
            int i = 55;
            String j3 = "Toggle Auto Enter";
            String i2;
            // Only tablets get a descriptive hint here; every other type gets "?".
            if (tablet) i2 = "E is=Auto Enter\n>is=automatic carrage return";
            else i2 = "?";

            addMapping(i, j3, i2);
            int k3 = 56;
            String j2 = "Toggle Input Scaling";
            String h2;
            if (tablet) {
                h2 = "I is=Idle Host Scale In/Out";
            } else h2 = "?";
            addMapping(k3, j2, h2);

            addMapping(14, "decode seven segment", "7-segment decode");
            addMapping(13, "Enter normal loose", "Enter Normal Loose\nFollowing parameter unknown, decode");

            addMapping(15, "Enter garbled raw decode", "Enter Garbled Raw Decode\nSend D/Garbled Data");

            // This branch runs only for one of the two device types. Its setValue keys, such as
            // keyboard_dpad1, end in text rather than a number, so the override's int.Parse fails
            // and the value is stored without entering keysToCommands. The arrows map to keys 129,
            // 130 and 131.
            if (type.Equals(StringTable.GetString2(1296))) {
                int i3 = 129;
                setValue("keyboard_dpad1", "265");
                addMapping(i3, "dpad arrow left", "Input Write LCL");
                
                setValue("keyboard_dpad2", "266");
                addMapping(i3 + 1, "dpad arrow up", "Input Scroll LCL Up");
                
                setValue("keyboard_dpad3", "264");
                addMapping(i3 + 2, "dpad arrow down", "Input Scroll LCL Down");

            } else if (tablet) {
                addMapping(45, "keyboard_leftarrow", "?? left");
                addMapping(46, "keyboard_rightarrow", "?? right");
                addMapping(189, "Ferret Translate", "FERRET translate to upper case");
            }

            // 10 pf keys
            for (i = 1; i <= 10; ++i) {
                // i = 1 gives key 20 and name decode_1; i = 10 gives key 29 and name decode_0,
                // because s wraps 10 to 0.
                int key = 19 + i;
                int s = (i == 10 ? 0 : i);
                addMapping(key, "decode_" + s, "PF key " + i);
            }



            // 10 shifted pf keys
            for (i = 11; i <= 20; ++i) {
                int key = 19 + i;
                // For non-device types the shifted keys move up by two. For example, i = 11 gives
                // key 30 on a device and key 32 otherwise, and i = 20 gives key 39 or 41 with name
                // decode_0.
                if (!device)
                    key += 2;
                int s = (i == 20 ? 0 : i - 10);
                // On tablets only the hints for shift 5 and shift 6 change; the key number and
                // command name are the same as in the general case.
                if (tablet && i == 15) {
                    addMapping(key, "decode_" + s, "shift 5\nAudio On/Sound On");
                } else if (tablet && i == 16) {
                    addMapping(key, "decode_" + s, "shift 6\nForce stop");
                } else {
                    addMapping(key, "decode_" + s, "PF key " + i);
                }
            }

            if (device) {
                // Device types get keys 40 to 43 named keyboard_1 to keyboard_4.
                for (i = 21; i <= 24; ++i) {
                    int key = 19 + i;
                    if (!device)
                        key += 2;
                    int s = i - 20;
                    addMapping(key, "keyboard_" + s, "PF key " + i);
                }
            } else if (type.Equals(StringTable.GetString2(7321)) || type.Equals(StringTable.GetString2(7294)) ||
                    type.Equals(StringTable.GetString2(37672)) || type.Equals(StringTable.GetString2(7270))) {
                for (i = 21; i <= 24; ++i) {
                    int key;
                    String k2;
                    // The first two extra commands reuse keys below the shifted range. For
                    // example, i = 21 gives key 30 with hint "PF key 11", and i = 23 gives key 42
                    // with hint "no 11". Keys 30 and 31 are free here because non-device shifted
                    // keys start at 32.
                    if (i < 23) {
                        key = 19 + i - 10;
                        k2 = "PF key " + (i - 10);
                    } else {
                        key = 19 + i;
                        k2 = "no " + (i - 12);
                    }
                    int s = i - 20;
                    addMapping(key, "keyboard_" + s, k2);
                }
            }

            if (!device) {
                // Letters map to keys 301 for 'a' through 326 for 'z', named decode_a to decode_z;
                // device types get none.
                for (int k = (int)'a'; k <= (int)'z'; ++k) {
                    addMapping(k - (int)'a' + 1 + 300, "decode_" + ((char)k));
                }
            }
        }

        private void addMapping(int key, String value_0) {
            addMapping(key, value_0, null);
        }

        /// <summary>
        /// The key number is stored as decimal text so that getCommandNumber can parse it back; a
        /// null hint is kept as null.
        /// </summary>
        private void addMapping(int key, String value_0, String hint) {
            String[] a = new String[3];
            a[0] = string.Empty + key;
            a[1] = value_0;
            a[2] = hint;
            mappings.Add(a);
        }

        /// <summary>
        /// Scans linearly and returns the first entry whose name equals key. It returns -1 when no
        /// entry matches or when the stored key text does not parse as an int.
        /// </summary>
        public int getCommandNumber(String key) {
            for (int i = 0; i < mappings.Count; ++i) {
                if (mappings[i][1].Equals(key)) {
                    try {
                        return int.Parse(mappings[i][0]);
                    } catch (System.Exception) {
                        return -1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Only string values whose key starts with keyboard_ (checked case-insensitively) are
        /// treated as key bindings. Every value, bound or not, is still passed to the base profile.
        /// </summary>
        public override void setValue(String key, object _value) {
            if (_value is String) {
                // this is a key code, we need to check to see if it's already
                // been assigned for a different function
                if (key.ToLower().StartsWith("keyboard_")) {
                    try {
                        // The command number is the text after the last underscore. keyboard_3
                        // yields 3, while keyboard_ctrl or keyboard_macro1 throw FormatException,
                        // which is swallowed, so those values are only stored.
                        int index = key.LastIndexOf('_');
                        int command;
                        String c = key.Substring(index + 1);
                        command = int.Parse(c);
                        // addKeyCode must run before base.setValue, because removeCommand reads
                        // the command's previous key code from values to unlink it from
                        // keysToCommands.
                        addKeyCode(command, (String) _value);
                    } catch (FormatException) {
                    }
                    base.setValue(key, _value);
                } else {
                    base.setValue(key, _value);
                }

            } else {
                base.setValue(key, _value);
            }
        }

        # region Key Handling

        /**
         * This method ensures that a key setting is not assigned to
         * multiple commands (which is checked here), and that
         * if a key setting changes, the hashtables are updated to point to the
         * proper command.
         */

        private void addKeyCode(int command, String keyCode) {
            // For example, if keyboard_1 holds "K" and keyboard_2 is then set to "K",
            // getCommand("K") returns 1. removeCommand(1) drops keyboard_1 from values and "K"
            // from the table. removeCommand(2) clears any old key held by command 2, and "K" is
            // then mapped to 2.
            int oldCommand = getCommand(keyCode);
            if (oldCommand != -1) {
                removeCommand(oldCommand, false);
            }
            removeCommand(command, false);
            keysToCommands.Add(keyCode, command);
        }

        /// <summary>
        /// Returns the command bound to a key code, or -1 when the code is unbound.
        /// </summary>
        public int getCommand(String kc) {
            if (keysToCommands.ContainsKey(kc))
                return (int) keysToCommands[kc];
            return -1;
        }

        private void removeCommand(int command, bool storeNull) {
            String key = "keyboard_" + command;
            // A command with no stored key code leaves both values and keysToCommands untouched.
            String oldKeyCode = (String) values[key];
            if (oldKeyCode != null) {
                /*
                The purpose of storeNull is to store a null value in
                values so that the method that sets the
                settings knows that the previous value was null and
                therefore doesn't need to add a setting for setting
                it null (in the shared preferences), as that
                operation may be very costly on some platforms (small limits
                on how many operations may be done).
                */
                if (storeNull) {
                    internalSetValue("keyboard_" + command, null);
                } else {
                    // With storeNull false, which is what addKeyCode passes, the entry is removed
                    // from values outright rather than kept as null.
                    values.Remove(key);
                }
                // Unlinks the previous key code so it no longer resolves to this command through
                // getCommand.
                keysToCommands.Remove(oldKeyCode);
            }
        }

        /// <summary>
        /// Returns the key code stored for a command, or null when nothing is stored or the stored
        /// value is not a string.
        /// </summary>
        public virtual String getKey(int command) {
            object o = values["keyboard_" + command];
            if (o is String) {
                return (String) o;
            }
            return null;
        }

        #endregion // Key Handling


        public override void setup(GlinkMain main) {
            // Delegates to the base two-argument setup with the fixed value 112.
            setup(main, 112);
        }

        public String getMacro(int index) {
            // The index is zero-based while the keys are one-based: index 0 reads keyboard_macro1
            // and index 19 reads keyboard_macro20.
            return getStringValue("keyboard_macro" + (index + 1));
        }

        public void setMacro(int index, String _value) {
            // Goes through the setValue override. The suffix after the last underscore, such as
            // macro1, fails int.Parse, so macros are stored as plain values and never enter
            // keysToCommands.
            setValue("keyboard_macro" + (index + 1), _value);
        }
    }
}
