// Part of the stand-in for wyDay's TurboActivate library (the SDK's own exceptions, as they came, plus
// the ones the stand-in throws when it refuses).
using System;

namespace wyDay.TurboActivate
{
    /// <summary>
    /// Base for licence-activation errors; each subclass fixes its own message, so catch the base
    /// to handle them all.
    /// </summary>
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Each subclass takes no arguments and carries only its fixed message.
    /// </summary>
    public class AccountCanceledException : TurboActivateException
    {
        public AccountCanceledException() : base("Can't activate because the LimeLM account is cancelled.")
        {
        }
    }

    public class PkeyRevokedException : TurboActivateException
    {
        public PkeyRevokedException() : base("The product key has been revoked.")
        {
        }
    }

    public class NotActivatedException : TurboActivateException
    {
        public NotActivatedException() : base("The product needs to be activated.")
        {
        }
    }

    public class TrialExtUsedException : TurboActivateException
    {
        public TrialExtUsedException() : base("The trial extension has already been used.")
        {
        }
    }

    public class TrialExtExpiredException : TurboActivateException
    {
        public TrialExtExpiredException() : base("The trial extension has expired.")
        {
        }
    }

    public class InvalidProductKeyException : TurboActivateException
    {
        public InvalidProductKeyException() : base("The product key is invalid or there's no product key.")
        {
        }
    }

    public class TrialExpiredException : TurboActivateException
    {
        public TrialExpiredException() : base("The trial has expired or no trial is granted.")
        {
        }
    }
}
