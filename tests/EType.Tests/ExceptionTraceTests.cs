/*
 * Checks the shared ExceptionTrace as a stack of at most twenty exceptions. Pop returns the newest
 * first and null once the stack is empty, pushes past twenty drop the oldest, and Reset empties
 * it.
 */
using System.Linq;
using EType.ErrorTrace;
using Xunit;

namespace EType.Tests
{
    public class ExceptionTraceTests
    {
        private readonly ExceptionTrace _trace = ExceptionTrace.Instance;

        public ExceptionTraceTests()
        {
            // Instance is shared by all tests, so each test starts from an empty trace.
            _trace.Reset();
        }

        [Fact]
        public void Pop_GivesLastPushedFirst_ThenNull()
        {
            ETypeException first = new ETypeException("first"), second = new ETypeException("second");
            _trace.Push(first);
            _trace.Push(second);

            Assert.Same(second, _trace.Pop());
            Assert.Same(first, _trace.Pop());
            Assert.Null(_trace.Pop());
        }

        [Fact]
        public void Push_KeepsTwentyNewest()
        {
            ETypeException[] pushed = Enumerable.Range(0, 25).Select(i => new ETypeException(i.ToString())).ToArray();
            foreach (ETypeException exception in pushed)
            {
                _trace.Push(exception);
            }

            // Of the 25 pushed, the first five (0 to 4) are dropped, so the pops give 24 down to
            // 5.
            Assert.Equal(20, _trace.Count);
            Assert.Equal(pushed.Skip(5).Reverse(), Enumerable.Range(0, 20).Select(i => _trace.Pop()));
        }

        [Fact]
        public void Reset_EmptiesTheTrace()
        {
            _trace.Push(new ETypeException("old"));

            _trace.Reset();

            Assert.Null(_trace.Pop());
        }
    }
}
