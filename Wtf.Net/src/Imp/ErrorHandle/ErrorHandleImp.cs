/*
 * Throws an exception of a type the caller chooses when a native handle is zero or an object is
 * null. The exception is built by reflection, with the message as the only constructor argument.
 */
using System;
using System.Reflection;

namespace Wtf.Net.Imp.ErrorHandle
{

    internal static class ErrorHandleImp
    {

        internal static readonly string NullMessageStr = "null";

        internal static void ThrowIfInvalidHandle<TException>(IntPtr handle, string errorMessage)
            where TException : Exception
        {
            if (handle != IntPtr.Zero)
            {
                return;
            }

            Throw<TException>(errorMessage);
        }

        internal static void ThrowIfNull<TObject, TException>(TObject @object, string errorMessage)
            where TObject : class
            where TException : Exception
        {
            if (@object != null)
            {
                return;
            }

            Throw<TException>(errorMessage);
        }

        internal static void Throw<TException>(string errorMessage)
            where TException : Exception
        {
            // Both public and non-public instance constructors are searched, so TException needs a
            // constructor taking one string; without one, Activator throws MissingMethodException
            // instead of the intended exception.
            throw Activator.CreateInstance(typeof(TException),
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null,
                new object[] { errorMessage },
                null) as Exception;
        }

    }

}
