using System;
using System.Threading;
using ImpactOPCErrorCodes;
using VisionSDK;

internal partial class Module1
{
    /// <summary>
    /// Copy-constructs an OPCCapableImpact (272 bytes: +0 VisionDeviceRoot, +4 name and +28
    /// address as wstrings, +204 the tool input list).
    /// </summary>
    internal static unsafe OPCCapableImpact* CapableImpactConstruct(OPCCapableImpact* p, OPCCapableImpact* _Right)
    {
        VisionDeviceRootConstruct((VisionDeviceRoot*)p, (VisionDeviceRoot*)_Right);
        WStringCopyConstruct((uint)p + 4, (std.wstring*)((nint)_Right + 4));
        WStringCopyConstruct((uint)p + 28, (std.wstring*)((nint)_Right + 28));
        NodeListValConstruct((std.node_list_val*)((nint)p + 204));
        CapableImpactSetToolInputs(p, (std.tool_input_list*)((nint)_Right + 204));
        return p;
    }

    internal static unsafe void CapableImpactDestruct(OPCCapableImpact* p)
    {
        ToolInputListDestruct((std.tool_input_list*)((nint)p + 204));
        WStringDestruct((std.wstring*)((nint)p + 28));
        WStringDestruct((std.wstring*)((nint)p + 4));
        VisionDeviceRootFree((VisionDeviceRoot*)p);
    }

    /// <summary>
    /// The VARTYPE of a tool input type, as NamespaceTypeMatches maps it; VT_EMPTY for others.
    /// </summary>
    internal static ushort ToolInputVarType(Impact__OPCDataType inputType)
    {
        switch (inputType)
        {
        case Impact__OPCDataType.Bool:
            return 11;
        case Impact__OPCDataType.Int:
            return 3;
        case Impact__OPCDataType.Double:
            return 5;
        case Impact__OPCDataType.String:
            return 8;
        }
        return 0;
    }

    /// <summary>
    /// Adds a branch for the device (once) and a readable leaf item per tool input. A tag (56
    /// bytes: +20 VARTYPE, +32 access rights, +48 the input's name, +52 its device) that exists
    /// already only gets its type set again when the input's type changed, and its device.
    /// </summary>
    internal static unsafe void NamespaceAddImpactToTree(OPCNamespace* p, CItemTree* tree, OPCCapableImpact* impact)
    {
        ushort* deviceName = WStringData((std.wstring*)((nint)impact + 4));
        CItemNode* branch = ItemTreeInsertNode(tree, deviceName, null, (CItemNode*)(-65536), (CItemNode*)(-65535));
        if (branch == null)
        {
            branch = ItemTreeFindPeer(tree, deviceName, ItemTreeGetRoot(tree));
        }
        uint head = (uint)(*(int*)((nint)impact + 204));
        for (uint input = (uint)(*(int*)head); input != head; input = (uint)(*(int*)input))
        {
            ushort* inputName = WStringData((std.wstring*)(input + 8));
            Impact__OPCDataType inputType = (Impact__OPCDataType)(*(int*)(input + 32));
            CItemNode* leaf = ItemTreeFindPeer(tree, inputName, ItemTreeGetChild(tree, branch));
            CDerivedItem* tag = ItemTreeGetItem(tree, leaf);
            if (tag == null)
            {
                tag = (CDerivedItem*)@new(56u);
                ConstructString((ATL.CStringW*)((nint)tag + 48), inputName);
                *(int*)((nint)tag + 32) = 1;
                *(ushort*)((nint)tag + 20) = ToolInputVarType(inputType);
                ItemTreeInsertNode(tree, inputName, tag, branch, (CItemNode*)(-65535));
            }
            else if (!NamespaceTypeMatches(p, tag, inputType))
            {
                *(ushort*)((nint)tag + 20) = ToolInputVarType(inputType);
            }
            *(int*)((nint)tag + 52) = (int)impact;
        }
    }

    /// <summary>
    /// Reads the item's tool input from its device into the toolkit item: the value, good
    /// quality (192) and the time, or bad quality (0) when the device does not answer.
    /// </summary>
    internal static unsafe ImpactErrorCode CallbackReadItem(ImpactOPCServerCallback* p, CTKItem* pItem)
    {
        CDerivedItem* tag = ItemTreeFindItem((CItemTree*)(*(int*)((nint)p + 28) + 292), (ushort*)(*(int*)((nint)pItem + 4)));
        if (tag == null)
        {
            return ImpactErrorCode.OPC_E_UNKNOWNITEMID;
        }
        ImpactErrorCode result = ImpactErrorCode.OPC_S_OK;
        _variant_t* value = (_variant_t*)@new(16u);
        VariantInit((tagVARIANT*)value);
        try
        {
            object read = VisionDeviceRootGet((VisionDeviceRoot*)(*(int*)((nint)tag + 52))).ReadOPCToolInput(new string((char*)DerivedItemGetName(tag)));
            ushort vt = *(ushort*)((nint)tag + 20);
            if (read is bool flag && vt == 11)
            {
                *(short*)((nint)value + 8) = (short)(flag ? -1 : 0);
            }
            else if (read is int number && vt == 3)
            {
                *(int*)((nint)value + 8) = number;
            }
            else if (read is double real && vt == 5)
            {
                *(double*)((nint)value + 8) = real;
            }
            else if (read is string text && vt == 8)
            {
                fixed (char* chars = text)
                {
                    *(int*)((nint)value + 8) = (int)SysAllocString((ushort*)chars);
                }
            }
            else
            {
                vt = 0;
                result = ImpactErrorCode.OPC_E_BADTYPE;
            }
            *(ushort*)value = vt;
        }
        catch (Exception)
        {
            result = ImpactErrorCode.E_FAIL;
        }
        VariantCopy((tagVARIANT*)((nint)pItem + 16), (tagVARIANT*)value);
        *(ushort*)((nint)pItem + 32) = (ushort)(result == ImpactErrorCode.OPC_S_OK ? 192 : 0);
        CoFileTimeNow((_FILETIME*)((nint)pItem + 36));
        VariantDestruct(value);
        delete((void*)value, 16u);
        TKItemUpdate(pItem);
        return result;
    }

    /// <summary>
    /// Finds a node by its fully qualified name, the names from the top joined by '.'.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeFindNode(CItemTree* p, ushort* pszFQNodeName)
    {
        CItemNode* node = null;
        CItemNode* peer = ItemTreeGetRoot(p);
        foreach (string part in new string((char*)pszFQNodeName).Split('.'))
        {
            fixed (char* name = part)
            {
                node = ItemTreeFindPeer(p, (ushort*)name, peer);
            }
            if (node == null)
            {
                return null;
            }
            peer = ItemTreeGetChild(p, node);
        }
        return node;
    }

    internal static unsafe int ItemTreeIsValidHandle(CItemTree* p, CItemNode* hNode)
    {
        return ((nint)hNode == -65536 || (nint)hNode == -65535 || ItemTreeOwnsNode(p, hNode) != 0) ? 1 : 0;
    }

    /// <summary>
    /// A node (32 bytes) keeps the tree it belongs to at +0.
    /// </summary>
    internal static unsafe int ItemTreeOwnsNode(CItemTree* p, CItemNode* hNode)
    {
        return (hNode != null && *(int*)hNode == (int)p) ? 1 : 0;
    }

    internal static unsafe CItemNode* ItemNodeNew(CItemTree* p, CDerivedItem* pItem, ushort* pszName, CItemNode* hParent)
    {
        CItemNode* node = (CItemNode*)@new(32u);
        *(int*)node = (int)p;
        *(int*)((nint)node + 4) = (int)pItem;
        *(int*)((nint)node + 8) = (int)hParent;
        ConstructString((ATL.CStringW*)((nint)node + 28), pszName);
        return node;
    }

    /// <summary>
    /// Links a new node after hInsertAfter among the top-level nodes; null puts it first.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeInsertRootNode(CItemTree* p, CDerivedItem* pItem, ushort* pszName, CItemNode* hInsertAfter)
    {
        return ItemNodeLink(ItemNodeNew(p, pItem, pszName, null), hInsertAfter, (int*)((nint)p + 4), null);
    }

    /// <summary>
    /// Links a new node after hInsertAfter among hParent's children (+20 first, +24 last); null
    /// puts it first.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeInsertChildNode(CItemTree* p, CDerivedItem* pItem, ushort* pszName, CItemNode* hParent, CItemNode* hInsertAfter)
    {
        return ItemNodeLink(ItemNodeNew(p, pItem, pszName, hParent), hInsertAfter, (int*)((nint)hParent + 20), (int*)((nint)hParent + 24));
    }

    /// <summary>
    /// Links node after hInsertAfter, or first through the link at first; a node that ends the
    /// row is stored at last when the row keeps its last node.
    /// </summary>
    internal static unsafe CItemNode* ItemNodeLink(CItemNode* node, CItemNode* hInsertAfter, int* first, int* last)
    {
        int* link = hInsertAfter == null ? first : (int*)((nint)hInsertAfter + 12);
        *(int*)((nint)node + 16) = (int)hInsertAfter;
        *(int*)((nint)node + 12) = *link;
        if (*link != 0)
        {
            *(int*)(*link + 16) = (int)node;
        }
        else if (last != null)
        {
            *last = (int)node;
        }
        *link = (int)node;
        return node;
    }

    /// <summary>
    /// The node's fully qualified name: the names from the top down, joined by '.'.
    /// </summary>
    internal static unsafe string ItemNodeFullName(CItemTree* p, CItemNode* hNode)
    {
        string name = new string((char*)GetString((ATL.CSimpleStringW*)((nint)hNode + 28)));
        for (CItemNode* parent = ItemTreeGetParent(p, hNode); parent != null; parent = ItemTreeGetParent(p, parent))
        {
            name = new string((char*)GetString((ATL.CSimpleStringW*)((nint)parent + 28))) + "." + name;
        }
        return name;
    }

    /// <summary>
    /// Constructs the 572-byte browser over the tree: +4 the tree, +8 the current branch (0 at the
    /// top), +12 the first node at the position, +16 the browse type, +544 the flat list.
    /// </summary>
    internal static unsafe CHierBrowser* HierBrowserConstruct(CHierBrowser* p, CItemTree* pTree)
    {
        BrowserConstruct((CTKBrowser*)p);
        *(int*)p = (int)browserVtable;
        *(int*)((nint)p + 4) = (int)pTree;
        *(int*)((nint)p + 8) = 0;
        *(int*)((nint)p + 16) = 0;
        PtrListConstruct((CPtrList*)((nint)p + 544), 10);
        HierBrowserRefreshPosition(p);
        return p;
    }

    /// <summary>
    /// Fills the flat list at +544 with the item ID of every leaf, depth first.
    /// </summary>
    internal static unsafe void HierBrowserFillFlatList(CHierBrowser* p)
    {
        HierBrowserClearList(p);
        CItemTree* tree = (CItemTree*)(*(int*)((nint)p + 4));
        CItemNode* node = ItemTreeGetRoot(tree);
        while (node != null)
        {
            if (ItemTreeGetItem(tree, node) != null)
            {
                ATL.CStringW* text = (ATL.CStringW*)@new(4u);
                fixed (char* name = ItemNodeFullName(tree, node))
                {
                    ConstructString(text, (ushort*)name);
                }
                PtrListAddTail((CPtrList*)((nint)p + 544), text);
            }
            CItemNode* next = ItemTreeGetChild(tree, node);
            while (next == null && node != null)
            {
                next = ItemTreeGetNextSibling(tree, node);
                node = ItemTreeGetParent(tree, node);
            }
            node = next;
        }
    }

    /// <summary>
    /// Moves up to the parent (dir 1) or down into the named branch (dir 2).
    /// </summary>
    internal static unsafe int HierBrowserChangePosition(CHierBrowser* p, int dir, ushort* pszName)
    {
        CItemTree* tree = (CItemTree*)(*(int*)((nint)p + 4));
        CItemNode* current = (CItemNode*)(*(int*)((nint)p + 8));
        if (dir == 1 && current != null)
        {
            *(int*)((nint)p + 8) = (int)ItemTreeGetParent(tree, current);
        }
        else
        {
            HierBrowserRefreshPosition(p);
            CItemNode* node = ItemTreeFindPeer(tree, pszName, (CItemNode*)(*(int*)((nint)p + 12)));
            if (dir != 2 || node == null || ItemTreeGetItem(tree, node) != null)
            {
                return -2147024809;
            }
            *(int*)((nint)p + 8) = (int)node;
        }
        HierBrowserRefreshPosition(p);
        return 0;
    }

    /// <summary>
    /// Hands the toolkit the branches (type 1) or leaves (type 2) at the position, or every item
    /// ID (type 3, the flat list).
    /// </summary>
    internal static unsafe int HierBrowserBrowse(CHierBrowser* p, int type)
    {
        CItemTree* tree = (CItemTree*)(*(int*)((nint)p + 4));
        *(int*)((nint)p + 16) = type;
        HierBrowserRefreshPosition(p);
        if (type == 3)
        {
            for (int* node = (int*)(*(int*)((nint)p + 548)); node != null; node = (int*)(*node))
            {
                ushort* text = GetString((ATL.CSimpleStringW*)node[2]);
                BrowserAddElement((CTKBrowser*)p, text, text, 1);
            }
            return 0;
        }
        for (CItemNode* node = (CItemNode*)(*(int*)((nint)p + 12)); node != null; node = ItemTreeGetNextSibling(tree, node))
        {
            int leaf = ItemTreeGetItem(tree, node) != null ? 1 : 0;
            if (leaf == (type == 2 ? 1 : 0))
            {
                fixed (char* itemID = leaf != 0 ? ItemNodeFullName(tree, node) : "")
                {
                    BrowserAddElement((CTKBrowser*)p, GetString((ATL.CSimpleStringW*)((nint)node + 28)), (ushort*)itemID, leaf);
                }
            }
        }
        return 0;
    }

    internal static unsafe int HierBrowserGetItemID(CHierBrowser* p, ushort* pszLeaf, ushort** ppszItemID)
    {
        CItemTree* tree = (CItemTree*)(*(int*)((nint)p + 4));
        HierBrowserRefreshPosition(p);
        CItemNode* node = ItemTreeFindPeer(tree, pszLeaf, (CItemNode*)(*(int*)((nint)p + 12)));
        if (node == null || ItemTreeGetItem(tree, node) == null)
        {
            return -2147024809;
        }
        string itemID = ItemNodeFullName(tree, node);
        ushort* text = (ushort*)TKAlloc((uint)(itemID.Length + 1) * 2);
        fixed (char* chars = itemID)
        {
            wcscpy_s(text, (uint)itemID.Length + 1, (ushort*)chars);
        }
        *ppszItemID = text;
        return 0;
    }

    internal static unsafe void HierBrowserDelete(CHierBrowser* p)
    {
        HierBrowserClearList(p);
        PtrListDestruct((CPtrList*)((nint)p + 544));
        BrowserDestruct((CTKBrowser*)p);
        delete((void*)p, 572u);
    }

    /// <summary>
    /// The browser's file-level state: its vtable, freed at exit.
    /// </summary>
    internal static unsafe int* browserVtable;

    internal static unsafe void AtExitBrowser()
    {
        delete(browserVtable);
        browserVtable = null;
    }
}
