/*
 * A WinForms form whose single Crystal viewer control fills the window and is bound at
 * construction to a client document's report source. Callers can show the form or take the viewer
 * control through CrystalViewerControl to host it elsewhere.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;

namespace Sage.Business.Reporting
{
    public class ReportViewer : Form
    {
        private IContainer components;
        internal CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer1;

        internal ReportViewer(ISCDReportClientDocument parent)
        {
            this.InitializeComponent();

            // InitializeComponent must run first, because it creates the viewer control that this
            // assignment uses.
            this.crystalReportViewer1.ReportSource = parent.ReportSource;
        }

        public Control CrystalViewerControl()
        {
            return this.crystalReportViewer1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.crystalReportViewer1 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();

            this.crystalReportViewer1.ActiveViewIndex = -1;
            this.crystalReportViewer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crystalReportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crystalReportViewer1.Location = new System.Drawing.Point(0, 0);
            this.crystalReportViewer1.Name = "crystalReportViewer1";
            this.crystalReportViewer1.Size = new System.Drawing.Size(427, 275);
            this.crystalReportViewer1.TabIndex = 0;

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(427, 275);
            this.Controls.Add(this.crystalReportViewer1);
            this.Name = "ReportViewer";
            this.Text = "ReportViewer";
            this.ResumeLayout(false);
        }
    }
}
