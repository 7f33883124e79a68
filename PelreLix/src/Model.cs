/*
 * Declares an empty public Model class that holds no state and defines no behavior.
 */
namespace PelreLix
{
    public class Model
    {
    }
}
