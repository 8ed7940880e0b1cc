<%@ Page Language="C#" Codebehind="WebForm1.aspx.cs" AutoEventWireup="false" Inherits="SqlAspNetToRENDAZA.WebForm1" %>
<html>
<body>
<form id="Form1" runat="server">
<asp:TextBox id="TextBox1" runat="server" /><br />
Name <asp:TextBox id="TextBox3" runat="server" /><br />
Phone <asp:TextBox id="TextBox4" runat="server" /><br />
SUID <asp:TextBox id="TextBox5" runat="server" /><br />
<asp:Button id="Button1" runat="server" Text="Connect" />
<asp:Button id="Button2" runat="server" Text="Insert" />
<asp:Button id="Button3" runat="server" Text="Delete" /><br />
<asp:TextBox id="TextBox2" runat="server" TextMode="MultiLine" Rows="10" Columns="60" />
</form>
</body>
</html>
