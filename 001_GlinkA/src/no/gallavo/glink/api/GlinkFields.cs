/*
 * Holds an ordered list of GlinkField objects built by the emulator, either every field or only
 * the variable ones, as chosen once in the constructor and reused by refresh. Items are addressed
 * from 1, and the lookups walk the list through item until it returns null. findByString uses the
 * API's text search and then maps the hit back to a field with findByPosition.
 */
using no.gallavo.glink.ext;
using System.Collections;

namespace no.gallavo.glink.api
{
	public class GlinkFields
	{
		private Loader parent;

		private ArrayList glFields;

		private bool changeable = false;

		private bool simFld = false;

		public GlinkFields(object _object, bool variableOnly, bool simFld)
		{
			// Any other argument leaves the list null, so getCount reports 0.
			if (_object is Loader)
			{
				this.changeable = variableOnly;
				this.simFld = simFld;
				this.parent = (Loader)_object;
				if (variableOnly)
				{
					this.glFields = this.parent.glmain.emu.getVariableFields(this.glFields, simFld);
					return;
				}
				this.glFields = this.parent.glmain.emu.getAllFields(this.glFields, simFld);
			}
		}

		public GlinkField findByPosition(Point targetPosition)
		{
			// The target and each field's one-based start and end are converted to screen offsets
			// so the comparison works across row boundaries.
			int screenOffset = this.parent.glmain.emu.getScreenOffset(targetPosition, true);
			
			GlinkField glinkField;
			for (int i = 1; (glinkField = this.item(i)) != null; 
				i++)
			{
				int screenOffset2 = this.parent.glmain.emu.getScreenOffset(glinkField.getStart(), true);
				int screenOffset3 = this.parent.glmain.emu.getScreenOffset(glinkField.getEnd(), true);
				if (screenOffset >= screenOffset2 && screenOffset <= screenOffset3)
				{
					return glinkField;
				}
				// The cell just before a field's start also counts as that field.
				if (screenOffset == screenOffset2 - 1)
				{
					return glinkField;
				}
			}
			return null;
		}

		public GlinkField findByString(string _string, Point startPos, int length, int dir, bool caseSensitive)
		{
			Point position = this.parent.glmain.glinkApi.findString(_string, startPos, length, dir, caseSensitive);
			// An empty point stands for "not found".
			if (position.IsEmpty)
			{
				return null;
			}
			GlinkField glinkField = this.findByPosition(position);
			if (glinkField == null)
			{
				return null;
			}
			// A match is rejected when the searched text is longer than the field that holds it.
			if (_string.Length > glinkField.getLength())
			{
				return null;
			}
			return glinkField;
		}

		public int getCount()
		{
			if (this.glFields == null)
			{
				return 0;
			}
			return this.glFields.Count;
		}

		/// <summary>
		/// Index 0, negative indexes and indexes above the count all give null, which ends the loop
		/// in findByPosition.
		/// </summary>
		public GlinkField item(int fieldIndex)
		{
			if (fieldIndex < 1)
			{
				return null;
			}
			if (this.glFields == null)
			{
				return null;
			}
			if (fieldIndex > this.getCount())
			{
				return null;
			}
			return (GlinkField)this.glFields[fieldIndex - 1];
		}

		public int getFieldIndex(GlinkField glField)
		{
			int count = this.getCount();
			for (int i = 1; i <= count; i++)
			{
				// Compares references, so only the very object from this list is found; 0 means
				// absent.
				if ((GlinkField)this.glFields[i - 1] == glField)
				{
					return i;
				}
			}
			return 0;
		}

		public void refresh()
		{
			if (this.glFields != null)
			{
				this.glFields.Clear();
			}
			// Sends command key -1 before the list is rebuilt with the constructor's original
			// flags.
			this.parent.glmain.glinkApi.sendCommandKey(-1);
			if (this.changeable)
			{
				this.glFields = this.parent.glmain.emu.getVariableFields(this.glFields, this.simFld);
				return;
			}
			this.glFields = this.parent.glmain.emu.getAllFields(this.glFields, this.simFld);
		}
	}
}
