namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The commands of the context menus. The address trees name some commands in their own way;
    /// names of one command share a value.
    /// </summary>
    public enum Command
    {
        DeleteClass,
        Expand,
        Collapse,
        DivertObject,
        DivertAction,
        SortCommObjectsAndAssosiations,
        ObjectSettings,
        RemoveAssociation,
        ChangeGA,
        ExpandAssociations,
        ChangeDevice,
        Delete,
        Edit_CutWithItems,
        Undelete,
        Export,
        ChooseActions,
        Sort, UpdateAfterSort = Sort,
        Find, SearchEnabled = Find, ToggleSearchMode = Find,
        Add, AddGA = Add, NewAddress = Add,
        Modify, Change = Modify, Properties = Modify,
        Remove,
        Favourites, Favourite = Favourites,
        PropertyChanged
    }

    /// <summary>
    /// What a change event tells of.
    /// </summary>
    public enum ChangeEventSpecifier
    {
        Other,
        ParameterDelete,
        ParameterApply,
        ParametersSynchronized,
        ChannelAppCreated,
        ChannelAppDelete,
        ClearDevice,
        AddressHasChanged,
        GroupAddressChanged,
        ProjectHasChanged,
        ListAdd,
        ListClear,
        ListRemove,
        ChildAdd,
        ChildRemove,
        ValueChange,
        ObjectDataChange,
        Children,
        Collection,
        Deletion
    }
}
