<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="FilterEditor" Title="Filter editor" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Filters</h2>
    <p><asp:RadioButton ID="rbFromFilter" runat="server" GroupName="filterType" Text="Senders" Checked="true" AutoPostBack="true" OnCheckedChanged="rbFromFilter_CheckedChanged" />
       <asp:RadioButton ID="rbToFilter" runat="server" GroupName="filterType" Text="Recipients" AutoPostBack="true" OnCheckedChanged="rbToFilter_CheckedChanged" />
       <asp:RadioButton ID="rbNoFilter" runat="server" GroupName="filterType" Text="No filter" AutoPostBack="true" OnCheckedChanged="rbNoFilter_CheckedChanged" /></p>
    <div id="idSearchHolder" runat="server">
        <p><asp:Label ID="lblSearchFilter" runat="server" AssociatedControlID="txtSearchFilter" Text="Search:" />
           <asp:TextBox ID="txtSearchFilter" runat="server" />
           <asp:Button ID="btnSearchFilter" runat="server" Text="Search" OnClick="btnSearchFilter_Click" />
           <asp:Button ID="btnUploadEmail" runat="server" Text="Add to the list" OnClick="btnUploadEmail_Click" />
           <asp:FileUpload ID="tofilterUpload" runat="server" />
           <asp:Button ID="btnUpload" runat="server" Text="Upload list" OnClick="btnUpload_Click" /></p>
    </div>
    <table>
        <tr>
            <td><div id="idListHolder" runat="server">
                <p>Available items:</p>
                <asp:ListBox ID="lstAvailableItems" runat="server" SelectionMode="Multiple" Rows="10" />
            </div></td>
            <td><div id="idCotrolsHolder" runat="server">
                <p><asp:Button ID="btnSelect" runat="server" Text="Select" OnClick="btnSelect_Click" /></p>
                <p><asp:Button ID="btnUnselect" runat="server" Text="Unselect" OnClick="btnUnselect_Click" /></p>
            </div></td>
            <td><p>Default action:
                <asp:DropDownList ID="lstDefaultAction" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstDefaultAction_SelectedIndexChanged">
                    <asp:ListItem Value="Deny">Deny</asp:ListItem>
                    <asp:ListItem Value="Allow">Allow</asp:ListItem>
                </asp:DropDownList></p>
                <p><asp:Label ID="lblSelected" runat="server" /></p>
                <asp:ListBox ID="lstFromSelected" runat="server" SelectionMode="Multiple" Rows="10" />
                <asp:ListBox ID="lstToSelected" runat="server" SelectionMode="Multiple" Rows="10" /></td>
        </tr>
    </table>
    <p><asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
       <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
       <asp:Button ID="btnCont" runat="server" Text="Continue" OnClick="btnCont_Click" />
       <asp:ImageButton ID="btnOK" runat="server" AlternateText="OK" OnClick="btnOK_Click" /></p>
    <p><asp:Label ID="lblError" runat="server" CssClass="demo" /></p>
</asp:Content>
