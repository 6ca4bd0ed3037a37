/*
 * Contract for an element that holds others as int values: Count and Elements expose the contents,
 * CanPop reports whether Pop is possible, and PopN/PopNFromBack take a given number.
 */
namespace Ralvitra.Client
{
    public interface IContainer
    {
        Element Element { get; }

        int Count { get; }

        int[] Elements { get; }

        bool CanPop();

        int[] Pop();

        int[] PopN(int total);

        int[] PopNFromBack(int total);
    }
}
