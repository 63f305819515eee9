internal partial class Module1
{
    /// <summary>
    /// Frees a block from WCharAllocate, NodeListAllocate or WStringVectorAllocate: blocks of 4096
    /// bytes or more came from AllocateAligned, which keeps the raw pointer just before them.
    /// </summary>
    internal static unsafe void DeallocateAligned(void* _Ptr, uint _Bytes)
    {
        if (_Ptr == null)
        {
            return;
        }
        if (_Bytes >= 4096u)
        {
            _Ptr = (void*)(*(int*)((nint)_Ptr - 4));
        }
        delete(_Ptr);
    }

    /// <summary>
    /// Copy-constructs a wstring at the address _Where from _Right.
    /// </summary>
    internal static unsafe void WStringCopyConstruct(uint _Where, std.wstring* _Right)
    {
        std.wstring* p = (std.wstring*)_Where;
        WStringTidyInit(p);
        WStringAssignChars(p, WStringData(_Right), (uint)(*(int*)((nint)_Right + 16)));
    }

    /// <summary>
    /// Assigns _Count units of _Ptr. Text that fits the capacity at +20 is copied in place;
    /// otherwise a buffer of at least half as much again is allocated and the old one freed.
    /// </summary>
    internal static unsafe std.wstring* WStringAssignChars(std.wstring* p, ushort* _Ptr, uint _Count)
    {
        uint capacity = (uint)(*(int*)((nint)p + 20));
        if (_Count > capacity)
        {
            if (_Count > WStringMaxSize(p))
            {
                ThrowLengthError(null);
            }
            uint newCapacity = _Count | 7u;
            if (newCapacity < capacity + (capacity >> 1))
            {
                newCapacity = capacity + (capacity >> 1);
            }
            ushort* buffer = WCharAllocate(null, newCapacity + 1);
            memmove(buffer, _Ptr, _Count * 2);
            if (capacity >= 8u)
            {
                DeallocateAligned((void*)(*(int*)p), (capacity + 1) * 2);
            }
            *(int*)p = (int)buffer;
            *(int*)((nint)p + 20) = (int)newCapacity;
        }
        else
        {
            memmove(WStringData(p), _Ptr, _Count * 2);
        }
        *(int*)((nint)p + 16) = (int)_Count;
        WStringData(p)[_Count] = 0;
        return p;
    }

    /// <summary>
    /// Appends _Count units of _Ptr, through a temporary copy so that _Ptr may point into p.
    /// </summary>
    internal static unsafe std.wstring* WStringAppendChars(std.wstring* p, ushort* _Ptr, uint _Count)
    {
        uint size = (uint)(*(int*)((nint)p + 16));
        if (_Count > WStringMaxSize(p) - size)
        {
            ThrowLengthError(null);
        }
        ushort* text = (ushort*)@new((size + _Count + 1) * 2);
        memmove(text, WStringData(p), size * 2);
        memmove(text + size, _Ptr, _Count * 2);
        WStringAssignChars(p, text, size + _Count);
        delete(text);
        return p;
    }

    /// <summary>
    /// Grows the vector's storage (+0 first, +4 end of elements, +8 end of storage) and inserts a
    /// copy of _Val at _Where. Elements are copied into the new storage and the old ones freed.
    /// </summary>
    internal static unsafe void WStringVectorGrowInsert(std.wstring_vector* p, uint _Where, std.wstring* _Val)
    {
        uint first = (uint)(*(int*)p);
        uint last = (uint)(*(int*)((nint)p + 4));
        uint size = (last - first) / 24u;
        if (size == 178956970u)
        {
            ThrowLengthError(null);
        }
        uint capacity = WStringVectorCalculateGrowth(p, size + 1);
        uint storage = (uint)WStringVectorAllocate(null, capacity);
        uint index = (_Where - first) / 24u;
        WStringCopyConstruct(storage + index * 24u, _Val);
        for (uint i = 0; i < size; i++)
        {
            WStringCopyConstruct(storage + (i < index ? i : i + 1) * 24u, (std.wstring*)(first + i * 24u));
        }
        WStringVectorTidy(p);
        *(int*)p = (int)storage;
        *(int*)((nint)p + 4) = (int)(storage + (size + 1) * 24u);
        *(int*)((nint)p + 8) = (int)(storage + capacity * 24u);
    }

    /// <summary>
    /// Destroys the elements, frees the storage and leaves the vector empty.
    /// </summary>
    internal static unsafe void WStringVectorTidy(std.wstring_vector* p)
    {
        uint first = (uint)(*(int*)p);
        if (first == 0)
        {
            return;
        }
        for (uint item = first; item != (uint)(*(int*)((nint)p + 4)); item += 24u)
        {
            WStringDestruct((std.wstring*)item);
        }
        DeallocateAligned((void*)first, (uint)(*(int*)((nint)p + 8)) - first);
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
    }

    internal static unsafe void WStringDestruct(std.wstring* p)
    {
        uint capacity = (uint)(*(int*)((nint)p + 20));
        if (capacity >= 8u)
        {
            DeallocateAligned((void*)(*(int*)p), (capacity + 1) * 2);
        }
        WStringTidyInit(p);
    }

    /// <summary>
    /// A new list node of 44 bytes; a null link points the node at itself (the head of an empty
    /// list).
    /// </summary>
    internal static unsafe std.node_list_node* NodeListNewNode(std.node_list_val* p, int _Next, int _Prev)
    {
        std.node_list_node* node = NodeListAllocate(null, 1u);
        *(int*)node = _Next != 0 ? _Next : (int)node;
        *(int*)((nint)node + 4) = _Prev != 0 ? _Prev : (int)node;
        return node;
    }

    /// <summary>
    /// The tool input list's destructor: the elements, then the head node.
    /// </summary>
    internal static unsafe void ToolInputListDestructBase(std.tool_input_list* p)
    {
        ToolInputListClear(p);
        NodeListFreeHead((std.node_list_val*)p);
    }

    /// <summary>
    /// Removes every element: a node holds the input's name (a wstring at +8), its type at +32
    /// and its index on the device at +36.
    /// </summary>
    internal static unsafe void ToolInputListClear(std.tool_input_list* p)
    {
        uint head = (uint)(*(int*)p);
        uint node = (uint)(*(int*)head);
        while (node != head)
        {
            uint next = (uint)(*(int*)node);
            WStringDestruct((std.wstring*)(node + 8));
            NodeListDeallocate(null, (std.node_list_node*)node);
            node = next;
        }
        *(int*)head = (int)head;
        *(int*)(head + 4) = (int)head;
        *(int*)((nint)p + 4) = 0;
    }

    /// <summary>
    /// List assignment: the old elements go, then each of _Right's is copied to the end.
    /// </summary>
    internal static unsafe std.tool_input_list* ToolInputListAssign(std.tool_input_list* p, std.tool_input_list* _Right)
    {
        if (p == _Right)
        {
            return p;
        }
        ToolInputListClear(p);
        uint rightHead = (uint)(*(int*)_Right);
        for (uint item = (uint)(*(int*)rightHead); item != rightHead; item = (uint)(*(int*)item))
        {
            ToolInputListAppend(p, WStringData((std.wstring*)(item + 8)), (uint)(*(int*)(item + 24)), *(int*)(item + 32), *(int*)(item + 36));
        }
        return p;
    }

    /// <summary>
    /// Adds an input at the end of the list.
    /// </summary>
    internal static unsafe void ToolInputListAppend(std.tool_input_list* p, ushort* name, uint length, int type, int index)
    {
        uint head = (uint)(*(int*)p);
        uint node = (uint)NodeListNewNode((std.node_list_val*)p, (int)head, *(int*)(head + 4));
        WStringTidyInit((std.wstring*)(node + 8));
        WStringAssignChars((std.wstring*)(node + 8), name, length);
        *(int*)(node + 32) = type;
        *(int*)(node + 36) = index;
        *(int*)(*(int*)(head + 4)) = (int)node;
        *(int*)(head + 4) = (int)node;
        *(int*)((nint)p + 4) = *(int*)((nint)p + 4) + 1;
    }
}
