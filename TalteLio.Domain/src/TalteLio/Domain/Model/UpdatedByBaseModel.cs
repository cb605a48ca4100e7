using System;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A domain object that records which user changed it last.
    /// </summary>
    public abstract class UpdatedByBaseModel : BaseModel
    {
        public Guid UpdatedById { get; set; }

        public User UpdatedBy { get; set; }
    }
}
