using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace GlinkI
{
    /// <summary>
    /// Adapter that shows each row of a string table as a two-line list item, using the
    /// controller's layout inflater to build rows.
    /// </summary>
    public class LongPressAdapter : BaseAdapter<Java.Lang.Object>
    {
        private GlinkIViewController aGlinkIViewController;
        /// <summary>
        /// Each inner array needs at least two entries: index 0 fills the first text view and index
        /// 1 fills the second.
        /// </summary>
        private String[][] pMsgtitle;
        private const String aQuote = "\"";

        public LongPressAdapter(GlinkIViewController rootController, String[][] optList)
        {
            aGlinkIViewController = rootController;
            pMsgtitle = optList;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Always returns null; GetView reads pMsgtitle directly by position instead.
        /// </summary>
        public override Java.Lang.Object this[int posistion]
        {
            get { return null; }
        }

        public override int Count
        {
            get { return pMsgtitle.Length; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;
            // Recycled rows are reused as they are, so a new row is inflated only when none is
            // passed in.
            if (row == null)
            {
                row = aGlinkIViewController.LayoutInflater.Inflate(Resource.Layout.listtwoitem, null, false);
            }
            var m = (TextView)row.FindViewById(Resource.Id.textview1);
            m.Text = pMsgtitle[position][0];

            m = (TextView)row.FindViewById(Resource.Id.textview2);
            // For example, the entry {"Open", "log.txt"} shows "log.txt" with the double quotes
            // included.
            m.Text = aQuote + pMsgtitle[position][1] + aQuote;
            return row;
        }
    }
}
