/*
 * Outcome of registering a user: the user id and a token.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.User.Features.Register.Output
{
    public class RegisterUserResult
    {
        public Guid UserId { get; set; }
        public string Token { get; set; }
    }
}
