using System;

namespace RensaNor.App.Exceptions
{
    /// <summary>
    /// The identification asked for already exists.
    /// </summary>
    public class ConflictException : Exception
    {
    }
}
