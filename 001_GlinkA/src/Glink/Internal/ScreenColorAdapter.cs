/*
 * Fills the rows of a settings list owned by a ScreenSgr activity. Count, each row entry, the
 * option data and the colour mappings are read from the activity at each call, so changes the
 * activity makes appear on the next refresh. Each entry's Kind decides what is written. A Label
 * sets plain text, and a Choice shows a header with its selected value. A Toggle shows a header
 * with a checkbox. A Navigate row shows two sample texts whose colours come from the palette
 * through the entry's mapping.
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

using GlinkI;
using Android.Hardware;
using System.Timers;
using Android.Gms.Ads;
using Color = no.gallavo.glink.ext.Color;

namespace Glink.Internal
{
    internal class ScreenColorAdapter : Android.Widget.BaseAdapter<Java.Lang.Object>
    {
        private ScreenSgr activity;

        private Color[] colors;

        /// <summary>
        /// Only the activity and the palette are stored, because rows, options and mappings are
        /// fetched through the activity in Count and GetView.
        /// </summary>
        public ScreenColorAdapter(ScreenSgr activity, System.Collections.Generic.List<ScreenListEntry> items, int[] mappings, Color[] colors)
        {
            this.activity = activity;
            this.colors = colors;
        }

        public override Java.Lang.Object this[int posistion] // Indexer, not in use
        {
            get { return null; }
        }

        public override long GetItemId(int position) // Used for id of selected item
        {
            return position;
        }

        public override int Count // Count of items in list
        {
            // The count is read from the activity on every call, so it tracks additions or
            // removals made there.
            get { return activity.Items.Count; }
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) // Sets new values to list item
        {
            ScreenListEntry cell = activity.Items[position];
            
            View view = convertView;
            // As with the colour cell list, a recycled row is reused only when its Id matches the
            // entry's layout id; a null or different row is inflated anew.
            if (view == null || view.Id != cell.LayoutId)
            {
                view = activity.LayoutInflater.Inflate(cell.LayoutId, null);
            }

            if (cell.Kind == ScreenListEntry.ListItemKind.Label)  // Label
            {
                TextView labelText = view.FindViewById<TextView>(Resource.Id.optLabel);
                labelText.Text = cell.Text;
            }
            else if (cell.Kind == ScreenListEntry.ListItemKind.Choice)  // List
            {
                TextView hdrText = view.FindViewById<TextView>(Resource.Id.paramHeader);
                // cell.Index selects the option record that supplies this row's header and value.
                hdrText.Text = activity.Options[cell.Index].paramHdr;

                TextView valueText = view.FindViewById<TextView>(Resource.Id.paramValue);
                // paramSelected indexes into paramList. For example, with paramSelected 2 the row
                // shows paramList[2].
                valueText.Text = activity.Options[cell.Index].paramList[activity.Options[cell.Index].paramSelected];
            }
            else if (cell.Kind == ScreenListEntry.ListItemKind.Toggle)  // Check box
            {
                TextView hdrText = view.FindViewById<TextView>(Resource.Id.checkHeader);
                hdrText.Text = activity.Options[cell.Index].paramHdr;

                CheckBox cbValue = view.FindViewById<CheckBox>(Resource.Id.checkbox);
                cbValue.Checked = activity.Options[cell.Index].paramChecked;
            }
            else if (cell.Kind == ScreenListEntry.ListItemKind.Navigate)  // Example
            {
                TextView hdrText = view.FindViewById<TextView>(Resource.Id.optHdr);
                hdrText.Text = cell.Text;

                LinearLayout exampleLayout = view.FindViewById<LinearLayout>(Resource.Id.optLayout);
                exampleLayout.SetBackgroundColor(Android.Graphics.Color.Red);

                TextView ExampleBg = view.FindViewById<TextView>(Resource.Id.optExampleFg);
                TextView ExampleFg = view.FindViewById<TextView>(Resource.Id.optExampleBg);

                // Mappings[MappedIndex] yields the palette value for this entry. Backgrounds take
                // its bright variant and text takes its normal variant, so both samples show the
                // same pairing.
                ExampleBg.SetBackgroundColor(ScreenListEntry.ToBrightColor(colors, activity.Mappings[cell.MappedIndex]));
                ExampleFg.SetBackgroundColor(ScreenListEntry.ToBrightColor(colors, activity.Mappings[cell.MappedIndex]));

                ExampleBg.SetTextColor(ScreenListEntry.ToNormalColor(colors, activity.Mappings[cell.MappedIndex]));
                ExampleFg.SetTextColor(ScreenListEntry.ToNormalColor(colors, activity.Mappings[cell.MappedIndex]));
                // The sample captions are looked up in the string table by numeric id rather than
                // written inline.
                ExampleBg.Text = StringTable.GetString2(10379);
                ExampleFg.Text = StringTable.GetString2(10386);
                // Underline is applied only when the entry is high intensity and the option at
                // index 1 is checked. Assigning PaintFlags sets underline as the only flag on
                // these text views.
                if (cell.IsHighIntensity && activity.Options[1].paramChecked)
                {
                    ExampleBg.PaintFlags = PaintFlags.UnderlineText;
                    ExampleFg.PaintFlags = PaintFlags.UnderlineText;
                }
            }

            return view;
        }
    }
}
