/*
 * Typed result list that adds no members of its own, so it behaves exactly like List<T>.
 */
namespace FrameSDK.Query.Models;

public class ListModel<T> : List<T>
{

}
