// The host's part of a start on Android, on the stand-in host: it makes the store's billing service
// (its stand-in) bindable and opens the app's launcher activity. Each line "back" typed in is a back
// press; the app closes when its activity finishes or the input ends.
using System;
using Android.App;
using Brararen.Droid;
using PlayStore;

Host.RegisterService(PlayStoreBillingService.BIND_ACTION, () => new PlayStoreBillingService());
Host.Launch<MainActivity>();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "back")
    {
        Host.PressBack();
        if (Host.Activity.IsFinishing)
        {
            break;
        }
    }
}
Host.Stop();
