/*
 * Two operations on a record: adding a new one or editing an existing one.
 */
namespace Q6AndroidXamarinClient.Models
{
    public enum OperateType
    {
        Add,
        Edit
    }
}
