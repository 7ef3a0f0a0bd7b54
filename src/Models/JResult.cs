/*
 * Wraps any value in a Data property set by the constructor.
 */
namespace ESarita_Project.Models
{
    public class JResult<T>
    {
        public JResult(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
