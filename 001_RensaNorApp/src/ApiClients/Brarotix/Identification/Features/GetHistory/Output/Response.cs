/*
 * One identification history entry. Opened is nullable while Created is not, and Direction is a
 * plain int with no meaning fixed here.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.GetHistory.Output
{
    public class Response
    {
        public string Id { get; set; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset? Opened { get; set; }
        public int Direction { get; set; }
        public Reply Reply { get; set; }
        public Author Author { get; set; }
    }
}
