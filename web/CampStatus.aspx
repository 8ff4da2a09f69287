<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="CampStatus" Title="Campaigns" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Campaigns</h2>
    <asp:GridView ID="gvCampaigns" runat="server" AutoGenerateColumns="false" OnRowCommand="gvCampaigns_RowCommand" EmptyDataText="No campaigns.">
        <Columns>
            <asp:BoundField DataField="Name" HeaderText="Name" />
            <asp:BoundField DataField="Status" HeaderText="Status" />
            <asp:BoundField DataField="SentMails" HeaderText="Sent" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton ID="lnkEdit" runat="server" Text="Edit" CommandName="EditCampaign" CommandArgument='<%# Eval("ID") %>' />
                    <asp:LinkButton ID="lnkDelete" runat="server" Text="Delete" CommandName="DeleteCampaign" CommandArgument='<%# Eval("ID") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <p><asp:LinkButton ID="lnkNewCampaign" runat="server" Text="New campaign" OnClick="lnkNewCampaign_Click" /></p>
</asp:Content>
