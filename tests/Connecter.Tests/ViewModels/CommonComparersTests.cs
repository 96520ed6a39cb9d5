using System;
using System.Collections;
using Connecter.ViewModels;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The creation-time sorters, given items created at the same moment.
    /// </summary>
    public class CommonComparersTests
    {
        private class Created : IContainCreatedAt
        {
            public DateTime CreatedAt { get; set; }
        }

        [Fact]
        public void Items_created_at_the_same_time_compare_equal_both_ways()
        {
            var at = new DateTime(2020, 5, 1, 12, 0, 0);
            var a = new Created { CreatedAt = at };
            var b = new Created { CreatedAt = at };

            foreach (IComparer sorter in new IComparer[] { IContainCreatedAtAscSorter.Instance, IContainCreatedAtDescSorter.Instance })
            {
                Assert.Equal(0, sorter.Compare(a, b));
                Assert.Equal(0, sorter.Compare(b, a));
                Assert.Equal(0, sorter.Compare(a, a));
            }
        }
    }
}
