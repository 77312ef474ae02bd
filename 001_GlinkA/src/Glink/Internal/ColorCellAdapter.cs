/*
 * Binds a list of ColorCell entries to Android list rows. For each position GetView takes the
 * matching cell and reuses the recycled row only when its Id equals that cell's layout id;
 * otherwise it inflates the layout through the activity. Header and footer cells get only their
 * label. Every other cell gets a label, two swatches coloured from the shared palette, and a
 * checkbox showing isChecked. The cell list and palette are read at each call, and Count follows
 * the list's current size.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.ext;
using Android.Graphics;

using Glink.Internal;
using GlinkI;
using Android.Hardware;
using System.Timers;
using Android.Gms.Ads;
using Color = no.gallavo.glink.ext.Color;

namespace Glink.Internal
{
    internal class ColorCellAdapter : Android.Widget.BaseAdapter<Java.Lang.Object>
    {
        private Android.App.Activity activity;
        private List<ColorCell> colorCells;

        private Color[] colors;

        public ColorCellAdapter(Android.App.Activity activity, List<ColorCell> colorCells, Color[] colors)
        {
            this.activity = activity;
            this.colorCells = colorCells;
            this.colors = colors;
        }

        public override Java.Lang.Object this[int posistion] // Indexer, not in use
        {
            get { return null; }
        }

        /// <summary>
        /// The row id is its position, so a selection handler can look up colorCells by the same
        /// index.
        /// </summary>
        public override long GetItemId(int position) // Used for id of selected item
        {
            return position;
        }

        public override int Count // Count of items in list
        {
            get { return colorCells.Count; }
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) // Sets new values to list item
        {
            ColorCell cell = colorCells[position];

            View view = convertView;
            // A null convertView or one whose Id differs from the cell's layout id is replaced.
            // This keeps a header row from being refilled as an OnOff row, whose widgets it lacks.
            if (view == null || view.Id != cell.viewId)
            {
                // Passing a null parent inflates the layout without attaching it, so the returned
                // view is left for the list to place.
                view = activity.LayoutInflater.Inflate(cell.viewId, null);
            }

            // Headers and footers use layouts that share the optLabel text view, so one branch
            // fills both.
            if (cell.cellType == ColorCell.CellType.Hdr || cell.cellType == ColorCell.CellType.Footer)  // Hdr / Footer
            {
                TextView valueText = view.FindViewById<TextView>(Resource.Id.optLabel);
                valueText.Text = cell.label;
            }
            else  // OnOff
            {
                TextView hdrText = view.FindViewById<TextView>(Resource.Id.optHdr);
                hdrText.Text = cell.label;

                LinearLayout exampleLayout = view.FindViewById<LinearLayout>(Resource.Id.optLayout);
                exampleLayout.SetBackgroundColor(Android.Graphics.Color.Red);

                TextView ExampleBg = view.FindViewById<TextView>(Resource.Id.optExampleFg);
                TextView ExampleFg = view.FindViewById<TextView>(Resource.Id.optExampleBg);
                TextView value = view.FindViewById<TextView>(Resource.Id.optValue);
                CheckBox cBox = view.FindViewById<CheckBox>(Resource.Id.optCheckbox);

                // Both swatches use the same colorIndex and colorType and differ only in the final
                // flag passed to GetPaletteColor, false here and true on the next line.
                ExampleBg.SetBackgroundColor(ColorCell.GetPaletteColor(colors, cell.colorIndex, cell.colorType, false));
                ExampleFg.SetBackgroundColor(ColorCell.GetPaletteColor(colors, cell.colorIndex, cell.colorType, true));
                // The value text is hidden and the checkbox is shown, so the row displays only the
                // cell's checked state.
                value.Visibility = ViewStates.Invisible;
                cBox.Visibility = ViewStates.Visible;
                cBox.Checked = cell.isChecked;
            }

            return view;
        }
    }
}
