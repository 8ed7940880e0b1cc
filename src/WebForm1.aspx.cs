/*
 * A Web Forms page that lists, inserts and deletes rows of a Student table through one
 * SqlConnection, which is rebuilt on every request from an app setting. Each button handler opens
 * the connection and runs its command. It then writes a status to TextBox1, calls GetStudentInfo
 * to refill TextBox2 with all rows, and closes the connection in a finally block. Insert reads
 * TextBox3 to TextBox5, and delete matches on TextBox3.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace SqlAspNetToRENDAZA
{
	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox TextBox1;
		protected System.Web.UI.WebControls.TextBox TextBox2;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.TextBox TextBox3;
		protected System.Web.UI.WebControls.TextBox TextBox4;
		protected System.Web.UI.WebControls.TextBox TextBox5;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.WebControls.Button Button3;

	
		/// <summary>
		/// Created in Page_Load, which runs before the button click handlers, so every handler sees
		/// a configured but unopened connection.
		/// </summary>
		private SqlConnection sqlConnection1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.sqlConnection1 = new SqlConnection();
			this.sqlConnection1.ConnectionString = 
				System.Configuration.ConfigurationManager.AppSettings["sqlConnection1.ConnectionString"];
			
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Button2.Click += new System.EventHandler(this.Button2_Click);
			this.Button3.Click += new System.EventHandler(this.Button3_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// Button1 only opens the connection and lists rows; an error from Open shows in
			// TextBox1, while read errors are written to TextBox2 by GetStudentInfo.
			try
			{
				sqlConnection1.Open();
				TextBox1.Text = "Connection Established";	
				GetStudentInfo();
			}
			catch(Exception ex)
			{
				TextBox1.Text = ex.Message;
			}
			finally
			{
				sqlConnection1.Close();
			}


		}

		private void Button2_Click(object sender, System.EventArgs e)
		{
			string strCommand = "INSERT INTO Student (Name, Phone, SUID) " 
				+ "VALUES (@Name, @Phone, @SUID)";
			SqlCommand sqlCommand = new SqlCommand(strCommand, sqlConnection1);
			sqlCommand.Parameters.Add("@Name", SqlDbType.VarChar, 20);
			sqlCommand.Parameters.Add("@Phone", SqlDbType.VarChar, 20);
			sqlCommand.Parameters.Add("@SUID", SqlDbType.VarChar, 20);
			sqlCommand.Parameters["@Name"].Value = TextBox3.Text;
			sqlCommand.Parameters["@Phone"].Value = TextBox4.Text;
			sqlCommand.Parameters["@SUID"].Value = TextBox5.Text;
			// Open runs before the try, so if it throws, the finally block is not entered and the
			// exception leaves the handler.
			sqlConnection1.Open();
			try
			{
				sqlCommand.ExecuteNonQuery();
				TextBox1.Text = "Insertion has been made";
				GetStudentInfo();
			}
			finally
			{
				sqlConnection1.Close();
			}
		}

		private void Button3_Click(object sender, System.EventArgs e)
		{
			// Every row whose Name equals the TextBox3 text is removed, so duplicate names are all
			// deleted together.
			string strCommand = "DELETE FROM Student WHERE (Name = @Original_Name)";
			SqlCommand sqlCommand = new SqlCommand(strCommand, sqlConnection1);
			sqlCommand.Parameters.Add(new 
				SqlParameter("@Original_Name", System.Data.SqlDbType.Char));
			sqlCommand.Parameters["@Original_Name"].Value = TextBox3.Text;
			sqlConnection1.Open();
			try
			{
				sqlCommand.ExecuteNonQuery();
				TextBox1.Text = "Deletion has been made";
				GetStudentInfo();
			}
			finally
			{
				sqlConnection1.Close();
			}
		}
		/// <summary>
		/// Expects sqlConnection1 to be open already; callers own opening and closing it.
		/// </summary>
		private void GetStudentInfo()
		{
			string strCommand = "SELECT * FROM Student";
			try
			{
				SqlCommand cmd = new SqlCommand(strCommand, sqlConnection1);
				SqlDataReader reader = cmd.ExecuteReader();
				// Clearing first keeps repeated clicks from stacking lists; for example, a row
				// Ann, 555, 12 becomes "Ann /  555 /  12" followed by a line break.
				if(TextBox2.Text.Length>0) 
					TextBox2.Text = "";
				while(reader.Read())
				{
					TextBox2.Text += reader["Name"] + " /  ";
					TextBox2.Text += reader["Phone"] + " /  ";
					TextBox2.Text += reader["SUID"] + "\r\n";
				}
				reader.Close();
			}
			catch(Exception ex)
			{
				TextBox2.Text += "\r\n**************************************";
				TextBox2.Text += "\r\nREADING:";
				TextBox2.Text += "\r\n  ERROR:" + ex.Message ;
				TextBox2.Text += "\r\n  SQL  :" + strCommand;
				TextBox2.Text += "\r\n**************************************";
			}
		}
	}
}
