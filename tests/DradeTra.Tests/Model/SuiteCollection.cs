using Xunit;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// Every test that touches DradeTra.Model.Package or BoardSuite.Suite joins this collection: the
    /// suite is one per process, so these tests run one after another over one shared SuiteFixture.
    /// </summary>
    [CollectionDefinition("Suite")]
    public class SuiteCollection : ICollectionFixture<SuiteFixture>
    {
    }
}
