// Stand-in for Plugin.Messaging (not served here): CrossMessaging.Current.PhoneDialer; a call prints "dial: <number>" through Xamarin.Forms.StandIn.
using System;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        static readonly IMessaging current = new MessagingImplementation();

        public static IMessaging Current => current;
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    sealed class MessagingImplementation : IMessaging
    {
        public IPhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    sealed class PhoneCallTask : IPhoneCallTask
    {
        /// <summary>
        /// Fixed at true, whereas the plugin checks whether the device can place calls.
        /// </summary>
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Xamarin.Forms.StandIn.Show("dial: " + number);
        }
    }
}
