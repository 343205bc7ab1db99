/*
 * Fills the registration dialog's status texts, date panel and action buttons from the current
 * registration state. EMRegSysModel picks the back-end: the version-4 model reads EMRegSys4, and
 * every other model reads EMRegSys. The method returns early if the chosen back-end is null. Each
 * state case sets the status and license-type texts through EM.GETLOC and shows or hides a set of
 * buttons. Buttons a case does not name keep whatever visibility earlier calls or the layout gave
 * them.
 */
using System;
using System.Windows;


using Ralbevel.ApplicationUtils;
using System.Windows.Controls;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Ralbevel.Utilities;

namespace Ralbevel.ApplicationAssembly
{
	/// <summary>
	/// The texts and buttons that show the registration state.
	/// </summary>
	public partial class EMRegistrationDialog : Window
	{
		/// <summary>
		/// Repeated calls build on the previous visibility rather than resetting it. For example, a
		/// button collapsed during one refresh stays collapsed in the next unless that next branch
		/// explicitly makes it visible.
		/// </summary>
		public void RefreshRegistrationDialog()		
		{
			// This is reset first because a PREACTIVATED refresh collapses the label. It also
			// keeps the label visible when the method returns early below.
			txtLICENSETypeLabel.Visibility = Visibility.Visible;

		    // Only the back-end the model actually uses is checked. Under version 4, EMRegSys may
		    // be null without stopping the refresh, and under other models EMRegSys4 may be null.
		    if (EMREGSYSMODEL.EMRegSysModelVersion4 == EMRegSysModel)
			{
				if (null == EMRegSys4)
				{
					return;
				}
			}
			else if (null == EMRegSys)
			{
				return;
			}

			// The date panel starts visible only for the serial-with-duration model. For the
			// version-4 model this sets it to Collapsed, and no case below makes it visible again;
			// cases without an end date only collapse it again.
			if (EMREGSYSMODEL.EMRegSysModelSerialWithDuration == EMRegSysModel)
			{
				panelDate.Visibility = Visibility.Visible;
			}
			else
			{
				panelDate.Visibility = Visibility.Collapsed;
			}

			// Under version 4 the guard above has already returned if EMRegSys4 is null. Every
			// other model, including serial-with-duration, takes the else branch and reads
			// EMRegSys.
			if ((EMREGSYSMODEL.EMRegSysModelVersion4 == EMRegSysModel) && (null != EMRegSys4))
			{
				// The cast expects addonsView's DataContext to be a RegistrationDlgView. Another
				// type throws an InvalidCastException, and a null DataContext fails on the
				// Licenses access below.
				RegistrationDlgView c = (RegistrationDlgView)addonsView.DataContext;

				// The addons button is shown for one or more licenses and collapsed for zero.
				if ((c.Licenses.Count) > 0) 
				{ 
					btnEnterAddons.Visibility = Visibility.Visible; 
				}
				else 
				{ 
					btnEnterAddons.Visibility = Visibility.Collapsed; 
				}

				// The e-mail field for an existing serial is shown only for a non-null, non-empty
				// KeyCode. This method never collapses it, so once shown it stays visible across
				// refreshes.
				if (null != KeyCode) {
					if (KeyCode.Length > 0) {
						txtEmailForExistingSerial.Visibility = Visibility.Visible;
					}	
				}

				// These nullable locals are shared by the cases; each case assigns them before
				// reading them.
				int? remainingDays;
				DateTime? endDate;

				// A state without a case here leaves every text and button exactly as before.
				switch (EMRegSys4.State)
				{
					case RegSys4.ApplicationState.PREACTIVATED:
						txtLICENSEType.Text = EM.GETLOC("keine Version freigegeben");
						txtLICENSETypeLabel.Visibility = Visibility.Collapsed;
						RegisterHeaderText.Text = EM.GETLOC("Vollversion noch nicht freigeschaltet").ToString();
						break;

					case RegSys4.ApplicationState.UNINIT:
						txtRegisterStatus.Text = EM.GETLOC("keine Registrierung");
						txtLICENSEType.Text = EM.GETLOC("keine Registrierung");
						break;

					case RegSys4.ApplicationState.FREE_DEMO:
						// A null result switches the status to the "no registration" text. A value
						// such as 12 is formatted into the remaining-days template as 12.
						remainingDays = EMRegSys4.GetRemainingRuntimeDays();
						if (remainingDays.HasValue)
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("kostenlose Demoversion - gültig noch {0} Tage"), remainingDays);
						}
						else
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("keine Registrierung"));
						}
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						btnStartDemoVersion.Visibility = Visibility.Visible;
						break;

					case RegSys4.ApplicationState.FREE_DEMO_EXPIRED:
						// Expired states fill the same templates with a literal 0 instead of
						// asking the back-end for remaining days.
						txtRegisterStatus.Text = string.Format(EM.GETLOC("kostenlose Demoversion - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						break;

					case RegSys4.ApplicationState.REGISTERED_DEMO:
						// There is no HasValue check here. If the call returns null, string.Format
						// treats the argument as empty, so the number slot in the text is left
						// blank.
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), EMRegSys4.GetRemainingRuntimeDays());
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnStartDemoVersion.Visibility = Visibility.Visible;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					case RegSys4.ApplicationState.REGISTERED_DEMO_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					// FREE_TRIAL shows the same text and the same 0 days as FREE_TRIAL_EXPIRED.
					case RegSys4.ApplicationState.FREE_TRIAL:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					case RegSys4.ApplicationState.FREE_TRIAL_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					// The expired full, press and subscription cases collapse the four demo, free
					// and start buttons. They leave btnBuyFullVersion untouched.
					case RegSys4.ApplicationState.FULL_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Collapsed;
						break;

					case RegSys4.ApplicationState.PRESS_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Collapsed;
						break;

					case RegSys4.ApplicationState.SUBSCRIPTION:
						// When remaining days are known, the value is fetched a second time for
						// formatting. Without a value, only the plain full-version text is shown.
						remainingDays = EMRegSys4.GetRemainingRuntimeDays();
						if (remainingDays.HasValue)
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), EMRegSys4.GetRemainingRuntimeDays());
						}
						else
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion"));
						}
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						// Only SUBSCRIPTION takes its date from GetSubscriptionEndDate.
						// SUBSCRIPTION_EXPIRED and the other states use GetLicenseEndDate.
						endDate = EMRegSys4.GetSubscriptionEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnBuyFullVersion.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Visible;
						break;

					case RegSys4.ApplicationState.SUBSCRIPTION_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Collapsed;
						break;

					// PRESS runs the same steps as FULL below; both read the license end date and
					// make only the start-full-version button visible.
					case RegSys4.ApplicationState.PRESS:
						remainingDays = EMRegSys4.GetRemainingRuntimeDays();
						if (remainingDays.HasValue)
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), EMRegSys4.GetRemainingRuntimeDays());
						}
						else
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion"));
						}
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnBuyFullVersion.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Visible;
						break;

					case RegSys4.ApplicationState.FULL:
						remainingDays = EMRegSys4.GetRemainingRuntimeDays();
						if (remainingDays.HasValue)
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion gültig noch {0} Tage"), EMRegSys4.GetRemainingRuntimeDays());
						}
						else
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Vollversion"));
						}
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						endDate = EMRegSys4.GetLicenseEndDate();
						if (endDate.HasValue)
						{
							txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
						}
						else
						{
							panelDate.Visibility = Visibility.Collapsed;
						}
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnBuyFullVersion.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Visible;
						break;
				}
			}
			else
			{
				// Legacy back-end. States not listed here also leave the controls unchanged.
				switch (EMRegSys.State)
				{
					case RegSys.RegStates.UNREGISTERED:
						txtRegisterStatus.Text = EM.GETLOC("keine Registrierung");
						txtLICENSEType.Text = EM.GETLOC("keine Registrierung");
						break;

					case RegSys.RegStates.FREEDEMO:
						// The legacy demo states show the fixed TRIALDURATION rather than a count
						// of days actually left.
						txtRegisterStatus.Text = string.Format(EM.GETLOC("kostenlose Demoversion - gültig noch {0} Tage"), EMRegSys.TRIALDURATION);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnStartDemoVersion.Visibility = Visibility.Visible;
						break;

					case RegSys.RegStates.FREEDEMO_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("kostenlose Demoversion - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						break;

					case RegSys.RegStates.REGISTEREDDEMO:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), EMRegSys.TRIALDURATION);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnStartDemoVersion.Visibility = Visibility.Visible;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					case RegSys.RegStates.REGISTEREDDEMO_EXPIRED:
						txtRegisterStatus.Text = string.Format(EM.GETLOC("Demoversion freigeschaltet - gültig noch {0} Tage"), 0);
						txtLICENSEType.Text = EM.GETLOC("Demo Version");
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						break;

					case RegSys.RegStates.REGISTERED:
						// The expiry is derived as the current time plus the remaining days, and
						// only its date part is shown. For example, 200 remaining days is at most
						// 365, so the user is asked to change the key by that date. With 400 days
						// the plain "full version unlocked" text appears instead.
						int remainingRuntime = EMRegSys.GetRemainingRuntimeDays();
						DateTime ls = DateTime.Now;
						ls = ls.AddDays(remainingRuntime);
						if (remainingRuntime <= 365)
						{
							txtRegisterStatus.Text = string.Format(EM.GETLOC("Keyänderung bitte bis {0} durchführen."), ls.ToShortDateString());
						}
						else
						{
							txtRegisterStatus.Text = EM.GETLOC("Vollversion freigeschaltet");
						}
						txtLICENSEType.Text = EM.GETLOC("Vollversion");
						// The computed date is shown whichever status text was chosen above.
						txtKeyExpireDate.Text = ls.ToShortDateString();
						btnStartDemoVersion.Visibility = Visibility.Collapsed;
						btnGetDemoLicense.Visibility = Visibility.Collapsed;
						btnBuyFullVersion.Visibility = Visibility.Collapsed;
						btnGetFreeLicense.Visibility = Visibility.Collapsed;
						btnStartFullVersion.Visibility = Visibility.Visible;
						break;
				}
			}
		}
	}
}
