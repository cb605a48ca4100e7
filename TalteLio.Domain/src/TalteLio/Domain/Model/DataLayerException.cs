/*
 * Wraps data-layer failures in one exception type that exposes a readable ValidationError text.
 * The message constructor copies the message into ValidationError. The Entity Framework
 * constructors pass an empty base message, keep the original exception as the inner exception and
 * build the text from it.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Text;

namespace TalteLio.Domain.Model
{
    public class DataLayerException : ApplicationException
    {
        private string _validationError;

        /// <summary>
        /// ValidationError stays null here.
        /// </summary>
        public DataLayerException() { /*default*/ }
        public DataLayerException(string message) : base(message) { ValidationError = message; }

        /// <summary>
        /// For example, one entity with two failing properties gives three lines: the entity
        /// header, then one "-- Property" line per error.
        /// </summary>
        public DataLayerException(DbEntityValidationException e) : base("", e)
        {
            var sb = new StringBuilder();
            foreach (var eve in e.EntityValidationErrors)
            {
                sb.AppendFormat("- Entity of type \"{0}\" has the following validation errors:", eve.Entry.Entity.GetType());
                sb.AppendLine();
                foreach (var ve in eve.ValidationErrors)
                {
                    sb.AppendFormat("-- Property \"{0}\".  Error: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    sb.AppendLine();
                }
            }

            ValidationError = sb.ToString();
        }

        public DataLayerException(DbUpdateException e) : base("", e)
        {
            // Uses the full ToString output, which includes the stack trace and inner exceptions.
            ValidationError = e.ToString();
        }

        public string ValidationError
        {
            get { return _validationError; }
            set { _validationError = value; }
        }

    }
}
