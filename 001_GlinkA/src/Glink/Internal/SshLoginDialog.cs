/*
 * Shows a modal Android dialog that edits the connection values held in the shared
 * glmain.dlgBase.sharingParams table, with extra user and password fields when the table holds the
 * SSH key. The constructor builds and shows the dialog at once, filling the fields from the table.
 * The positive button and the Go action on the last field both run validateComLogin. When
 * validation passes, it writes the values back, adds the Ok entry and pulses the table's monitor,
 * so a thread waiting on that table can read the result. The negative button adds Ok as false and
 * pulses the same way.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using GlinkI;
using no.gallavo.glink;
using no.gallavo.glinkui;

namespace Glink.Internal
{
/// <summary>
/// Dialog asking for the connection host and port and, for SSH, user and password.
/// </summary>
internal class SshLoginDialog
{
	private GlinkIViewController controller;
	private GlinkMain glmain;
	private AlertDialog comParamsDialog;
	private bool isSsh;

	public SshLoginDialog(GlinkIViewController controller)
	{
		this.controller = controller;
		glmain = this.controller.glinkControl.glmain;
		showComParamsDialog();
	}

	private void showComParamsDialog()
	{
		// isSsh picks the layout, title and labels, and decides whether the user and password
		// fields exist and are read back.
		isSsh = glmain.dlgBase.sharingParams.Contains(GlinkControl.ComLogonParam.SSH);
		AlertDialog.Builder builder = new AlertDialog.Builder(controller);
		builder.SetTitle(isSsh ? Texts.getText(5049) : glmain.config.com.type + StringTable.GetString2(7339) + Texts.getText(5056));

		FrameLayout layout = new FrameLayout(controller);
		int id = isSsh ? Resource.Layout.comparamssh : Resource.Layout.comparams;

		var view = controller.LayoutInflater.Inflate(id, layout);
		EditText host = view.FindViewById<EditText>(Resource.Id.host);
		host.Text = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Server];
		// Once an empty field is found, errored stays true and later fields no longer call
		// RequestFocus. Only the user field and the last field ever request it, so focus goes to
		// the first of them that is empty.
		bool errored = ((host.Text == null) || (host.Text.Length <= 0));
		host.InputType = (InputTypes.ClassText | InputTypes.TextVariationVisiblePassword);
		host.ImeOptions = (ImeAction.Next);
		host = view.FindViewById<EditText>(Resource.Id.port);
		host.Text = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Port];
		host.InputType = (InputTypes.ClassText | InputTypes.TextVariationVisiblePassword);
		host.ImeOptions = (ImeAction.Next);
		view.FindViewById<TextView>(Resource.Id.host_label).Text = (isSsh ? Texts.getText(5050) : Texts.getText(5054));
		view.FindViewById<TextView>(Resource.Id.port_label).Text = (isSsh ? Texts.getText(5051) : Texts.getText(5055));
		//
		if (isSsh)
		{
			view.FindViewById<TextView>(Resource.Id.user_label).Text = Texts.getText(5052);
			view.FindViewById<TextView>(Resource.Id.password_label).Text = Texts.getText(5053);

			host = view.FindViewById<EditText>(Resource.Id.cuser);
			host.Text = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.User];
			if (!errored)
			{
				if ((host.Text == null) || (host.Text.Length <= 0))
				{
					host.RequestFocus();
					errored = true;
				}
			}
			host.InputType = (InputTypes.ClassText | InputTypes.TextVariationVisiblePassword);
			host.ImeOptions = (ImeAction.Next);
			host = view.FindViewById<EditText>(Resource.Id.cpassword);
			host.Text = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Password];
			host.InputType = (InputTypes.ClassText | InputTypes.TextVariationPassword);
		}
		// host now holds the last field: the password for SSH, the port otherwise. Go on that
		// field submits the dialog.
		host.ImeOptions = (ImeAction.Go);
		host.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
		{
			if (e.ActionId == ImeAction.Go)
			{
				if (validateComLogin(true))
				{
					((Dialog)comParamsDialog).Dismiss();
				}
			}
		};
		if (!errored)
		{
			if ((host.Text == null) || (host.Text.Length <= 0))
			{
				host.RequestFocus();
			}
		}
		// Without SetCancelable(false), back or an outside tap could close the dialog without
		// setting Ok or pulsing the monitor.
		builder.SetView(view)
			   .SetCancelable(false)
			   .SetPositiveButton(Texts.getText(5030), (EventHandler<DialogClickEventArgs>)null)
			   .SetNegativeButton(Texts.getText(5062), (sender, e) =>
			   {
				   // Cancel reports Ok as false, wakes the waiters and leaves the edited values
				   // unsaved.
				   glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.Ok, false);
				   lock (glmain.dlgBase.sharingParams)
					   Monitor.PulseAll(glmain.dlgBase.sharingParams);
			   });

		comParamsDialog = builder.Show();
		// The positive button's Click handler is attached after Show, replacing the builder's
		// auto-dismiss. The dialog therefore stays open while the input is invalid.
		var btn = comParamsDialog.GetButton(((int)DialogButtonType.Positive));
		btn.Click += (object sender, EventArgs e) =>
		{
			if (validateComLogin(true))
			{
				((Dialog)comParamsDialog).Dismiss();
			}
		};
	}

	/// <summary>
	/// Validates the data entered.
	/// </summary>
	/// <param name="ok"> True if the user confirmed the dialog. </param>
	/// <returns> True if the data was good. </returns>
	private bool validateComLogin(bool ok)
	{
		if (ok)
		{
			var serverName = ((TextView)comParamsDialog.FindViewById(Resource.Id.host)).Text;
			if ((serverName == null) || (serverName.Length <= 0))
			{
				comParamsDialog.FindViewById(Resource.Id.host).RequestFocus();
				return false;
			}

			var port = ((TextView)comParamsDialog.FindViewById(Resource.Id.port)).Text;
			if ((port == null) || (port.Length <= 0))
			{
				comParamsDialog.FindViewById(Resource.Id.port).RequestFocus();
				return false;
			}
			int portNumber = 1;
			try
			{
				// "22" parses to 22 and passes. "abc" throws and becomes -1. Like "0" or "70000",
				// it then fails the range check and focus moves back to the port field.
				portNumber = int.Parse(port);
			}
			catch (Exception)
			{
				portNumber = -1;
			}
			if (portNumber < 1 || portNumber > 65535)
			{
				comParamsDialog.FindViewById(Resource.Id.port).RequestFocus();
				return false;
			}

			glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Server] = serverName;
			// The port is stored as the text the user entered, not as the parsed number.
			glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Port] = port;

			if (isSsh)
			{
				// User
				var user = ((TextView)comParamsDialog.FindViewById(Resource.Id.cuser)).Text;
				glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.User] = user;

				// Password
				var password = ((TextView)comParamsDialog.FindViewById(Resource.Id.cpassword)).Text;
				glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Password] = password;
			}
		}
		// Ok is added only after the values are stored, so a woken waiter sees complete data.
		glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.Ok, ok);
		lock (glmain.dlgBase.sharingParams)
			Monitor.PulseAll(glmain.dlgBase.sharingParams);
		return true;
	}
 }
}
