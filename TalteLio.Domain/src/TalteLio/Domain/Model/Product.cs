namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Product Abstraction
    /// </summary>
    public class Product
    {
        #region Public Properties

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Maximum contexts allowed to be created
        /// </summary>
        public int MaxContexts { get; set; }

        /// <summary>
        /// Maximum users allowed to be created
        /// </summary>
        public int MaxUsers { get; set; }

        /// <summary>
        /// Maximum entities allowed to be created per contexts
        /// </summary>
        public int MaxContextEntities { get; set; }


        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Product()
        {
        }
        #endregion Constructors
    }
}
