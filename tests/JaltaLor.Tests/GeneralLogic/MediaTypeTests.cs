using MELMENEX.jaltaLor.GeneralLogic;
using Xunit;

namespace JaltaLor.Tests.GeneralLogic
{
    public class MediaTypeTests
    {
        [Fact]
        public void MediaTypeNumbersAreTheStoredOnes()
        {
            Assert.Equal(0, (int)MediaType.TwistedPair);
            Assert.Equal(1, (int)MediaType.Powerline);
        }
    }
}
