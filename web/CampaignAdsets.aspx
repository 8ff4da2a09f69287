<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="CampaignAdsets" Title="Campaign ad sets" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Ad sets of <%= Server.HtmlEncode(CampaignName) %></h2>
    <div id="divexis" runat="server">
        <p><asp:Label ID="lblexist" runat="server" Text="The campaign shows these ad sets:" /></p>
        <asp:GridView ID="gvAdsets" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnRowCommand="gvAdsets_RowCommand" OnRowCreated="gvAdsets_RowCreated" OnRowEditing="gvAdsets_RowEditing"
            OnRowDeleting="gvAdsets_RowDeleting" OnPageIndexChanging="gvAdsets_PageIndexChanging">
            <Columns>
                <asp:BoundField DataField="id" HeaderText="#" />
                <asp:BoundField DataField="adsPerMail" HeaderText="Ads per mail" />
                <asp:BoundField DataField="position" HeaderText="Position" />
                <asp:BoundField DataField="type" HeaderText="Type" />
                <asp:CommandField ShowEditButton="true" EditText="Edit" />
                <asp:CommandField ShowDeleteButton="true" DeleteText="Delete" />
                <asp:ButtonField CommandName="preview" Text="Preview" />
            </Columns>
        </asp:GridView>
    </div>
    <p><asp:Button ID="btnNewBanner" runat="server" Text="New ad set" OnClick="btnNewBanner_Click" /></p>
    <p><asp:ImageButton ID="btnBack" runat="server" AlternateText="Back" OnClick="btnBack_Click" />
       <asp:ImageButton ID="btnSave" runat="server" AlternateText="Save" OnClick="btnSave_Click" />
       <asp:ImageButton ID="btnCont" runat="server" AlternateText="Continue" OnClick="btnCont_Click" /></p>
    <p><asp:Label ID="lblDebug" runat="server" /></p>
</asp:Content>
