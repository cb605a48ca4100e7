using TalteLio.Domain.Model;
using Xunit;

namespace TalteLio.Tests
{
    public class DomainRulesTests
    {
        [Fact]
        public void UserExceptionCarriesTheMessageShownToTheUser()
        {
            Assert.Equal("bad", new UserException("bad").Message);
        }
    }
}
