using System;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A user of the system as the server knows it.
    /// </summary>
    public class User
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public override string ToString() { return DisplayName; }
    }
}
