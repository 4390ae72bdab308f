/*
 * A plain List of Resource, adding no members of its own.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System.Collections.Generic;

    public class ResourceList : List<Resource>
    {
    }
}
