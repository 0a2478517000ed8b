using Admin.Shared.Extensions;
using Xunit;

namespace EvleVik.Tests
{
    public class AccountHashTests
    {
        // The admin list from the server holds these hashes; an account is matched by them.
        [Fact]
        public void ComputeHashIsTheDashedUpperCaseSha1OfTheUtf8Text()
        {
            Assert.Equal("7C-4A-8D-09-CA-37-62-AF-61-E5-95-20-94-3D-C2-64-94-F8-94-1B", "123456".ComputeHash());
        }
    }
}
