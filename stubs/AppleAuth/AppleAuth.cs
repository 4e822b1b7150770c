// Stand-in for the Sign in with Apple Unity plugin (AppleAuth and its Enums, Interfaces, Extensions, Native parts).
// Sign in with Apple is not available here: IsCurrentPlatformSupported is false, and a login attempt ends in an error
// ("not supported on this platform"), delivered like the plugin's callbacks, by the manager's next Update().
using System;
using System.Collections.Generic;
using System.Linq;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions { None = 0, IncludeFullName = 1, IncludeEmail = 2 }

    // ASAuthorizationError codes.
    public enum AuthorizationErrorCode { Unknown = 1000, Canceled = 1001, InvalidResponse = 1002, NotHandled = 1003, Failed = 1004 }

    public enum PersonNameFormatterStyle { Default, Short, Medium, Long, Abbreviated }

    public enum RealUserStatus { Unsupported = 0, Unknown = 1, LikelyReal = 2 }
}

namespace AppleAuth.Interfaces
{
    public interface IAppleError
    {
        int Code { get; }
        string Domain { get; }
        string LocalizedDescription { get; }
    }

    public interface IPersonName
    {
        string NamePrefix { get; }
        string GivenName { get; }
        string MiddleName { get; }
        string FamilyName { get; }
        string NameSuffix { get; }
        string Nickname { get; }
        IPersonName PhoneticRepresentation { get; }
    }

    public interface ICredential
    {
        string User { get; }
    }

    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }
        byte[] AuthorizationCode { get; }
        string State { get; }
        string[] AuthorizedScopes { get; }
        IPersonName FullName { get; }
        string Email { get; }
        RealUserStatus RealUserStatus { get; }
    }

    public interface IPasswordCredential : ICredential
    {
        string Password { get; }
    }

    // Turns the native side's answers into credentials and errors (the stand-in has no native side to answer).
    public interface IPayloadDeserializer
    {
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer
    {
    }
}

namespace AppleAuth.Extensions
{
    public static class PersonNameExtensions
    {
        // The name as the system's name formatter would write it, in the given style.
        public static string ToLocalizedString(this IPersonName personName, PersonNameFormatterStyle style = PersonNameFormatterStyle.Default, bool usePhoneticRepresentation = false)
        {
            // This stub builds the name in C# from its parts, whereas the plugin asks the system's
            // name formatter, so the results can differ from the device's localized output.
            var n = usePhoneticRepresentation && personName.PhoneticRepresentation != null ? personName.PhoneticRepresentation : personName;
            string Join(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
            switch (style)
            {
                case PersonNameFormatterStyle.Short:
                    return !string.IsNullOrEmpty(n.Nickname) ? n.Nickname : !string.IsNullOrEmpty(n.GivenName) ? n.GivenName : n.FamilyName ?? "";
                case PersonNameFormatterStyle.Long:
                    return Join(n.NamePrefix, n.GivenName, n.MiddleName, n.FamilyName, n.NameSuffix);
                case PersonNameFormatterStyle.Abbreviated:
                    return string.Concat(new[] { n.GivenName, n.FamilyName }.Where(p => !string.IsNullOrEmpty(p)).Select(p => char.ToUpperInvariant(p[0])));
                default:
                    return Join(n.GivenName, n.FamilyName);
            }
        }
    }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public readonly LoginOptions Options;
        public readonly string Nonce;
        public readonly string State;

        public AppleAuthLoginArgs(LoginOptions options, string nonce = null, string state = null)
        {
            Options = options;
            Nonce = nonce;
            State = state;
        }
    }

    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void Update();
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        sealed class AppleError : IAppleError
        {
            public int Code { get; set; }
            public string Domain { get; set; }
            public string LocalizedDescription { get; set; }
        }

        readonly IPayloadDeserializer payloadDeserializer;
        readonly Queue<Action> pending = new Queue<Action>();

        public AppleAuthManager(IPayloadDeserializer payloadDeserializer)
        {
            this.payloadDeserializer = payloadDeserializer;
        }

        /// <summary>
        /// Fixed to false in this stub; the plugin reports true on Apple platforms that support
        /// Sign in with Apple.
        /// </summary>
        public static bool IsCurrentPlatformSupported => false;

        /// <summary>
        /// loginArgs and successCallback are never used here; the plugin passes the options, nonce
        /// and state to the native sign-in request.
        /// </summary>
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback)
        {
            var error = new AppleError
            {
                Code = (int)AuthorizationErrorCode.NotHandled,
                Domain = "com.apple.AuthenticationServices.AuthorizationError",
                LocalizedDescription = "Sign in with Apple is not supported on this platform"
            };
            lock (pending) pending.Enqueue(() => errorCallback?.Invoke(error));
        }

        public void Update()
        {
            while (true)
            {
                Action next;
                lock (pending)
                {
                    if (pending.Count == 0) return;
                    next = pending.Dequeue();
                }
                next();
            }
        }
    }
}
