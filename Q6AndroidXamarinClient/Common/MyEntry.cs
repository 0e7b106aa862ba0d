/*
 * An Entry subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace Q6AndroidXamarinClient.Common
{
    public class MyEntry : Entry
    {
    }
}
