/*
 * Collects a four-digit pass code through four one-character entries, moving focus forward as each
 * one is filled. In validate mode the joined code is compared with the one read from user
 * preferences, and a match logs in with the stored account name and password. In create mode the
 * code is entered twice, saved only when both entries match, and login then runs. The fourth
 * entry's handler drives both flows on a background task, so each UI change is posted back to the
 * main thread. The forget button deletes the stored values and slides in a login page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Q6AndroidXamarinClient.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Q6AndroidXamarinClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasscodePage : ContentPage
	{
		#region variable
		string FirstPassCode;
		string SecondPassCode;
		string screenMode;
		/// <summary>
		/// These three values are read once, when the page is constructed, so later preference
		/// changes are not seen by this instance.
		/// </summary>
		private string dbPassCode = App.UserPreferences.GetValueForKeyString("PassCode");
		private string accountName = App.UserPreferences.GetValueForKeyString("AccountName");
		private string password = App.UserPreferences.GetValueForKeyString("Password");
		#endregion

		#region property
		/// <summary>
		/// Null or empty values are ignored; otherwise the value is also shown as the title text,
		/// posted to the main thread.
		/// </summary>
		public string ScreenMode
		{
			get { return screenMode; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						passCodeTitle.Text = value;
					});

					screenMode = value;
				}
			}
		}
		#endregion

		#region constructor
		public PasscodePage()
		{
			InitializeComponent();
		}
		#endregion

		#region override
		protected override void OnAppearing()
		{
			base.OnAppearing();

			Device.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(100);
				FirstEntry.Focus();
			});
		}
		#endregion

		#region event
		private void ForgetButton_Clicked(object sender, EventArgs e)
		{
			// All three stored keys are removed first, then the login page replaces MainPage
			// starting one screen width to the left and slides to x = 0 over 500 ms.
			Task.Run(() =>
			{
				App.UserPreferences.DeleteValueForKeyString("PassCode");
				App.UserPreferences.DeleteValueForKeyString("AccountName");
				App.UserPreferences.DeleteValueForKeyString("Password");

				Device.BeginInvokeOnMainThread(async () =>
				{
					LoginPage loginPage = new LoginPage
					{
						TranslationX = -App.ScreenWidth
					};

					Application.Current.MainPage = loginPage;
					await loginPage.TranslateTo(0, 0, 500, Easing.SinOut);
				});
			});
		}

		void FirstEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			Entry s = (Entry)sender;

			// Focus only moves forward when the entry reaches exactly one character; clearing an
			// entry does not move it back.
			if (s.Text.Length == 1)
			{
				SecondEntry.Focus();
			}
		}

		void SecondEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			Entry s = (Entry)sender;

			if (s.Text.Length == 1)
			{
				ThirdEntry.Focus();
			}
		}

		void ThirdEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			Entry s = (Entry)sender;

			if (s.Text.Length == 1)
			{
				FourthEntry.Focus();
			}
		}

		void FourthEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			Entry s = (Entry)sender;

			if (s == null)
			{
				return;
			}

			// The texts are copied here on the UI thread so the background task works on these
			// copies and does not read the controls.
			var entryText = s.Text;
			var firstEntryText = FirstEntry.Text;
			var secondEntryText = SecondEntry.Text;
			var thirdEntryText = ThirdEntry.Text;
			var fourthEntryText = FourthEntry.Text;

			Task.Run(() =>
			{
				// ClearEntryText sets the fourth entry to "" and raises this handler again; this
				// return keeps that from counting as a submission.
				if (string.IsNullOrEmpty(entryText))
				{
					return;
				}

				if (ScreenMode == "Validate Pass Code")
				{
					// A submission needs every entry filled; for example, filling the fourth while
					// the first is empty falls to the else branch, which warns and clears.
					if (entryText.Length == 1 && !string.IsNullOrEmpty(firstEntryText) && !string.IsNullOrEmpty(secondEntryText) && !string.IsNullOrEmpty(thirdEntryText) && !string.IsNullOrEmpty(fourthEntryText))
					{
						string text = firstEntryText + secondEntryText + thirdEntryText + fourthEntryText;

						if (dbPassCode == text)
						{
							AllEntryUnfocus();

							HUDProvider.ShowLoading();

							LoginManager.Login(accountName, password, false);
						}
						else
						{
							HUDProvider.ShowWarning("Your Pass Code is not right, please reenter again", 2000);
							ClearEntryText();

							Device.BeginInvokeOnMainThread(() =>
							{
								FirstEntry.Focus();
							});
						}
					}
					else
					{
						HUDProvider.ShowWarning("Your Pass Code is not right, please reenter again", 2000);
						ClearEntryText();

						Device.BeginInvokeOnMainThread(() =>
						{
							FirstEntry.Focus();
						});
					}
				}
				else if (ScreenMode == "Create Pass Code")
				{
					if (entryText.Length == 1 && !string.IsNullOrEmpty(firstEntryText) && !string.IsNullOrEmpty(secondEntryText) && !string.IsNullOrEmpty(thirdEntryText) && !string.IsNullOrEmpty(fourthEntryText))
					{
						// An empty FirstPassCode marks the first of two submissions. Only the
						// title label changes to "Validate Pass Code" while ScreenMode stays
						// "Create Pass Code", so the next entry still takes this branch.
						if (string.IsNullOrEmpty(FirstPassCode))
						{
							// First submit
							FirstPassCode = firstEntryText + secondEntryText + thirdEntryText + fourthEntryText;

							ClearEntryText();

							Device.BeginInvokeOnMainThread(() =>
							{
								passCodeTitle.Text = "Validate Pass Code";
								FirstEntry.Focus();
							});
						}
						else
						{
							// Once both codes have matched, SecondPassCode stays set and later
							// submissions in create mode do nothing.
							if (string.IsNullOrEmpty(SecondPassCode))
							{
								// Second submit
								SecondPassCode = firstEntryText + secondEntryText + thirdEntryText + fourthEntryText;

								if (FirstPassCode == SecondPassCode)
								{
									// Operate success
									AllEntryUnfocus();

									HUDProvider.ShowLoading();

									App.UserPreferences.SetValueForKeyString("PassCode", SecondPassCode);

									// After success, it will be jumped to HomePage
									LoginManager.Login(accountName, password, false);
								}
								else
								{
									// Two entrys is not the same, it will back to the first time input
									HUDProvider.ShowWarning("Your Pass Code is not right, please reenter again", 2000);

									// Assigning ScreenMode also resets the title label, and
									// emptying both codes restarts the two-step entry.
									ScreenMode = "Create Pass Code";
									FirstPassCode = "";
									SecondPassCode = "";
									ClearEntryText();

									Device.BeginInvokeOnMainThread(() =>
									{
										FirstEntry.Focus();
									});
								}
							}
						}
					}
				}
			});
		}
		#endregion

		#region function
		void ClearEntryText()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				FirstEntry.Text = "";
				SecondEntry.Text = "";
				ThirdEntry.Text = "";
				FourthEntry.Text = "";
			});
		}

		void EnabledEntry()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				FirstEntry.IsEnabled = true;
				SecondEntry.IsEnabled = true;
				ThirdEntry.IsEnabled = true;
				FourthEntry.IsEnabled = true;
			});
		}

		void AllEntryUnfocus()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				FirstEntry.Unfocus();
				SecondEntry.Unfocus();
				ThirdEntry.Unfocus();
				FourthEntry.Unfocus();
			});
		}
		#endregion
	}
}
