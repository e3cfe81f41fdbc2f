/*
 * Pairs one tracked object, such as a path, with the identity of its owner.
 */
namespace PelsaRex.Instrumentation.Garbage
{
    public class GarbageItem<T>
    {
        public T ItemObject{get;set;}

        public string Owner { get; set; }
    }
}
