using System;

#nullable disable

namespace JalraRa
{
    public partial class StColorDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelPickerType = new System.Windows.Forms.Panel();
            this.btnShowRgb = new System.Windows.Forms.Button();
            this.btnShowAci = new System.Windows.Forms.Button();
            this.panelOkCancel = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelARGB = new System.Windows.Forms.Panel();
            this.textBoxRgbHex = new System.Windows.Forms.TextBox();
            this.lblA = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelHSL = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.checkBoxSmoothing = new System.Windows.Forms.CheckBox();
            this.pickerRgb = new JalraRa.StColorPickerRgb();
            this.pickerAlpha = new JalraRa.StColorPickerAlpha();
            this.pickerAci = new JalraRa.StColorPickerAci();
            this.boxL = new JalraRa.StNumberBox();
            this.boxS = new JalraRa.StNumberBox();
            this.boxH = new JalraRa.StNumberBox();
            this.boxA = new JalraRa.StNumberBox();
            this.boxB = new JalraRa.StNumberBox();
            this.boxG = new JalraRa.StNumberBox();
            this.boxR = new JalraRa.StNumberBox();
            this.panelPickerType.SuspendLayout();
            this.panelOkCancel.SuspendLayout();
            this.panelARGB.SuspendLayout();
            this.panelHSL.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelPickerType
            // 
            this.panelPickerType.Controls.Add(this.btnShowRgb);
            this.panelPickerType.Controls.Add(this.btnShowAci);
            this.panelPickerType.Location = new System.Drawing.Point(6, 3);
            this.panelPickerType.Name = "panelPickerType";
            this.panelPickerType.Size = new System.Drawing.Size(547, 28);
            this.panelPickerType.TabIndex = 0;
            // 
            // btnShowRgb
            // 
            this.btnShowRgb.Location = new System.Drawing.Point(273, 0);
            this.btnShowRgb.Name = "btnShowRgb";
            this.btnShowRgb.Size = new System.Drawing.Size(273, 28);
            this.btnShowRgb.TabIndex = 0;
            this.btnShowRgb.Text = "True Color";
            this.btnShowRgb.UseVisualStyleBackColor = true;
            this.btnShowRgb.Click += new System.EventHandler(this.btnShowRgb_Click);
            // 
            // btnShowAci
            // 
            this.btnShowAci.Location = new System.Drawing.Point(0, 0);
            this.btnShowAci.Name = "btnShowAci";
            this.btnShowAci.Size = new System.Drawing.Size(273, 28);
            this.btnShowAci.TabIndex = 0;
            this.btnShowAci.Text = "Index Color";
            this.btnShowAci.UseVisualStyleBackColor = true;
            this.btnShowAci.Click += new System.EventHandler(this.btnShowAci_Click);
            // 
            // panelOkCancel
            // 
            this.panelOkCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.panelOkCancel.Controls.Add(this.btnOk);
            this.panelOkCancel.Controls.Add(this.btnCancel);
            this.panelOkCancel.Location = new System.Drawing.Point(459, 484);
            this.panelOkCancel.Name = "panelOkCancel";
            this.panelOkCancel.Size = new System.Drawing.Size(96, 80);
            this.panelOkCancel.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(16, 49);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(76, 31);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(16, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 31);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panelARGB
            // 
            this.panelARGB.AutoSize = true;
            this.panelARGB.Controls.Add(this.textBoxRgbHex);
            this.panelARGB.Controls.Add(this.boxA);
            this.panelARGB.Controls.Add(this.lblA);
            this.panelARGB.Controls.Add(this.boxB);
            this.panelARGB.Controls.Add(this.label3);
            this.panelARGB.Controls.Add(this.boxG);
            this.panelARGB.Controls.Add(this.label2);
            this.panelARGB.Controls.Add(this.boxR);
            this.panelARGB.Controls.Add(this.label1);
            this.panelARGB.Location = new System.Drawing.Point(459, 34);
            this.panelARGB.Name = "panelARGB";
            this.panelARGB.Size = new System.Drawing.Size(96, 129);
            this.panelARGB.TabIndex = 0;
            // 
            // textBoxRgbHex
            // 
            this.textBoxRgbHex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxRgbHex.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxRgbHex.Location = new System.Drawing.Point(22, 108);
            this.textBoxRgbHex.Name = "textBoxRgbHex";
            this.textBoxRgbHex.ReadOnly = true;
            this.textBoxRgbHex.Size = new System.Drawing.Size(70, 16);
            this.textBoxRgbHex.TabIndex = 10;
            this.textBoxRgbHex.Text = "#C9FAA014";
            // 
            // lblA
            // 
            this.lblA.AutoSize = true;
            this.lblA.Location = new System.Drawing.Point(3, 85);
            this.lblA.Name = "lblA";
            this.lblA.Size = new System.Drawing.Size(15, 15);
            this.lblA.TabIndex = 1;
            this.lblA.Text = "A";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 58);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(14, 15);
            this.label3.TabIndex = 1;
            this.label3.Text = "B";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(15, 15);
            this.label2.TabIndex = 1;
            this.label2.Text = "G";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(14, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "R";
            // 
            // panelHSL
            // 
            this.panelHSL.Controls.Add(this.boxL);
            this.panelHSL.Controls.Add(this.label7);
            this.panelHSL.Controls.Add(this.boxS);
            this.panelHSL.Controls.Add(this.label8);
            this.panelHSL.Controls.Add(this.boxH);
            this.panelHSL.Controls.Add(this.label9);
            this.panelHSL.Location = new System.Drawing.Point(459, 161);
            this.panelHSL.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.panelHSL.Name = "panelHSL";
            this.panelHSL.Size = new System.Drawing.Size(96, 85);
            this.panelHSL.TabIndex = 0;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(3, 63);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(13, 15);
            this.label7.TabIndex = 1;
            this.label7.Text = "L";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 36);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(13, 15);
            this.label8.TabIndex = 1;
            this.label8.Text = "S";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 9);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(16, 15);
            this.label9.TabIndex = 1;
            this.label9.Text = "H";
            // 
            // checkBoxSmoothing
            // 
            this.checkBoxSmoothing.AutoSize = true;
            this.checkBoxSmoothing.Location = new System.Drawing.Point(464, 400);
            this.checkBoxSmoothing.Name = "checkBoxSmoothing";
            this.checkBoxSmoothing.Size = new System.Drawing.Size(85, 19);
            this.checkBoxSmoothing.TabIndex = 11;
            this.checkBoxSmoothing.Text = "Smoothing";
            this.checkBoxSmoothing.UseVisualStyleBackColor = true;
            this.checkBoxSmoothing.CheckedChanged += new System.EventHandler(this.checkBoxSmoothing_CheckedChanged);
            // 
            // pickerRgb
            // 
            this.pickerRgb.ActColor = System.Drawing.Color.Empty;
            this.pickerRgb.AllowCheckApplyAlpha = false;
            this.pickerRgb.ApplyAlphaToCube = false;
            this.pickerRgb.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.pickerRgb.Location = new System.Drawing.Point(8, 34);
            this.pickerRgb.MaximumSize = new System.Drawing.Size(450, 450);
            this.pickerRgb.MinimumSize = new System.Drawing.Size(450, 450);
            this.pickerRgb.Name = "pickerRgb";
            this.pickerRgb.Size = new System.Drawing.Size(450, 450);
            this.pickerRgb.TabIndex = 9;
            this.pickerRgb.ColorChanged += new System.EventHandler(this.pickerRgb_ColorChanged);
            // 
            // pickerAlpha
            // 
            this.pickerAlpha.ActAlpha = 255;
            this.pickerAlpha.ActColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.pickerAlpha.ActPercent = 0;
            this.pickerAlpha.AllowStepBox = false;
            this.pickerAlpha.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.pickerAlpha.Location = new System.Drawing.Point(8, 484);
            this.pickerAlpha.MaximumSize = new System.Drawing.Size(450, 80);
            this.pickerAlpha.MinimumSize = new System.Drawing.Size(450, 80);
            this.pickerAlpha.Name = "pickerAlpha";
            this.pickerAlpha.Size = new System.Drawing.Size(450, 80);
            this.pickerAlpha.TabIndex = 8;
            this.pickerAlpha.AlphaChanged += new System.EventHandler(this.pickerAlpha_AlphaChanged);
            this.pickerAlpha.PercentChanged += new System.EventHandler(this.pickerAlpha_PercentChanged);
            // 
            // pickerAci
            // 
            this.pickerAci.ActColorIndex = ((short)(0));
            this.pickerAci.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.pickerAci.IncludeByLayerByBlock = false;
            this.pickerAci.Location = new System.Drawing.Point(8, 34);
            this.pickerAci.MaximumSize = new System.Drawing.Size(450, 450);
            this.pickerAci.MinimumSize = new System.Drawing.Size(450, 450);
            this.pickerAci.Name = "pickerAci";
            this.pickerAci.Size = new System.Drawing.Size(450, 450);
            this.pickerAci.TabIndex = 7;
            this.pickerAci.ColorChanged += new System.EventHandler(this.pickerAci_ColorChanged);
            // 
            // boxL
            // 
            this.boxL.ActValue = 10;
            this.boxL.BackColor = System.Drawing.SystemColors.Window;
            this.boxL.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxL.IsCycling = false;
            this.boxL.Location = new System.Drawing.Point(22, 59);
            this.boxL.Margin = new System.Windows.Forms.Padding(2);
            this.boxL.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxL.MaxValue = 100;
            this.boxL.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxL.MinValue = 0;
            this.boxL.Name = "boxL";
            this.boxL.ReadOnly = false;
            this.boxL.Size = new System.Drawing.Size(70, 23);
            this.boxL.StepOrList = 1;
            this.boxL.TabIndex = 2;
            this.boxL.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxL.TextUnit = "";
            this.boxL.ValueChanged += new System.EventHandler(this.numBoxHSL_ValueChanged);
            // 
            // boxS
            // 
            this.boxS.ActValue = 10;
            this.boxS.BackColor = System.Drawing.SystemColors.Window;
            this.boxS.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxS.IsCycling = false;
            this.boxS.Location = new System.Drawing.Point(22, 32);
            this.boxS.Margin = new System.Windows.Forms.Padding(2);
            this.boxS.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxS.MaxValue = 100;
            this.boxS.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxS.MinValue = 0;
            this.boxS.Name = "boxS";
            this.boxS.ReadOnly = false;
            this.boxS.Size = new System.Drawing.Size(70, 23);
            this.boxS.StepOrList = 1;
            this.boxS.TabIndex = 2;
            this.boxS.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxS.TextUnit = "";
            this.boxS.ValueChanged += new System.EventHandler(this.numBoxHSL_ValueChanged);
            // 
            // boxH
            // 
            this.boxH.ActValue = 10;
            this.boxH.BackColor = System.Drawing.SystemColors.Window;
            this.boxH.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxH.IsCycling = true;
            this.boxH.Location = new System.Drawing.Point(22, 5);
            this.boxH.Margin = new System.Windows.Forms.Padding(2);
            this.boxH.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxH.MaxValue = 359;
            this.boxH.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxH.MinValue = 0;
            this.boxH.Name = "boxH";
            this.boxH.ReadOnly = false;
            this.boxH.Size = new System.Drawing.Size(70, 23);
            this.boxH.StepOrList = 1;
            this.boxH.TabIndex = 2;
            this.boxH.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxH.TextUnit = "";
            this.boxH.ValueChanged += new System.EventHandler(this.numBoxHSL_ValueChanged);
            // 
            // boxA
            // 
            this.boxA.ActValue = 10;
            this.boxA.BackColor = System.Drawing.SystemColors.Window;
            this.boxA.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxA.IsCycling = false;
            this.boxA.Location = new System.Drawing.Point(22, 81);
            this.boxA.Margin = new System.Windows.Forms.Padding(2);
            this.boxA.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxA.MaxValue = 255;
            this.boxA.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxA.MinValue = 0;
            this.boxA.Name = "boxA";
            this.boxA.ReadOnly = false;
            this.boxA.Size = new System.Drawing.Size(70, 23);
            this.boxA.StepOrList = 1;
            this.boxA.TabIndex = 2;
            this.boxA.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxA.TextUnit = "";
            this.boxA.ValueChanged += new System.EventHandler(this.numBoxA_ValueChanged);
            // 
            // boxB
            // 
            this.boxB.ActValue = 10;
            this.boxB.BackColor = System.Drawing.SystemColors.Window;
            this.boxB.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxB.IsCycling = false;
            this.boxB.Location = new System.Drawing.Point(22, 54);
            this.boxB.Margin = new System.Windows.Forms.Padding(2);
            this.boxB.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxB.MaxValue = 255;
            this.boxB.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxB.MinValue = 0;
            this.boxB.Name = "boxB";
            this.boxB.ReadOnly = false;
            this.boxB.Size = new System.Drawing.Size(70, 23);
            this.boxB.StepOrList = 1;
            this.boxB.TabIndex = 2;
            this.boxB.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxB.TextUnit = "";
            this.boxB.ValueChanged += new System.EventHandler(this.numBoxRGB_ValueChanged);
            // 
            // boxG
            // 
            this.boxG.ActValue = 10;
            this.boxG.BackColor = System.Drawing.SystemColors.Window;
            this.boxG.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxG.IsCycling = false;
            this.boxG.Location = new System.Drawing.Point(22, 27);
            this.boxG.Margin = new System.Windows.Forms.Padding(2);
            this.boxG.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxG.MaxValue = 255;
            this.boxG.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxG.MinValue = 0;
            this.boxG.Name = "boxG";
            this.boxG.ReadOnly = false;
            this.boxG.Size = new System.Drawing.Size(70, 23);
            this.boxG.StepOrList = 1;
            this.boxG.TabIndex = 2;
            this.boxG.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxG.TextUnit = "";
            this.boxG.ValueChanged += new System.EventHandler(this.numBoxRGB_ValueChanged);
            // 
            // boxR
            // 
            this.boxR.ActValue = 10;
            this.boxR.BackColor = System.Drawing.SystemColors.Window;
            this.boxR.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.boxR.IsCycling = false;
            this.boxR.Location = new System.Drawing.Point(22, 0);
            this.boxR.Margin = new System.Windows.Forms.Padding(2);
            this.boxR.MaximumSize = new System.Drawing.Size(0, 23);
            this.boxR.MaxValue = 255;
            this.boxR.MinimumSize = new System.Drawing.Size(0, 23);
            this.boxR.MinValue = 0;
            this.boxR.Name = "boxR";
            this.boxR.ReadOnly = false;
            this.boxR.Size = new System.Drawing.Size(70, 23);
            this.boxR.StepOrList = 1;
            this.boxR.TabIndex = 2;
            this.boxR.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.boxR.TextUnit = "";
            this.boxR.ValueChanged += new System.EventHandler(this.numBoxRGB_ValueChanged);
            // 
            // StColorDialog
            // 
            this.TopMost = true;
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(561, 575);
            this.Controls.Add(this.checkBoxSmoothing);
            this.Controls.Add(this.pickerRgb);
            this.Controls.Add(this.pickerAlpha);
            this.Controls.Add(this.pickerAci);
            this.Controls.Add(this.panelHSL);
            this.Controls.Add(this.panelARGB);
            this.Controls.Add(this.panelOkCancel);
            this.Controls.Add(this.panelPickerType);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StColorDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Color Dialog";
            this.panelPickerType.ResumeLayout(false);
            this.panelOkCancel.ResumeLayout(false);
            this.panelARGB.ResumeLayout(false);
            this.panelARGB.PerformLayout();
            this.panelHSL.ResumeLayout(false);
            this.panelHSL.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Panel panelPickerType;
        private System.Windows.Forms.Panel panelOkCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panelARGB;
        private System.Windows.Forms.Label label1;
        private StNumberBox boxR;
        private StNumberBox boxA;
        private System.Windows.Forms.Label lblA;
        private StNumberBox boxB;
        private System.Windows.Forms.Label label3;
        private StNumberBox boxG;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelHSL;
        private StNumberBox boxL;
        private System.Windows.Forms.Label label7;
        private StNumberBox boxS;
        private System.Windows.Forms.Label label8;
        private StNumberBox boxH;
        private System.Windows.Forms.Label label9;
        private StColorPickerAci pickerAci;
        private StColorPickerAlpha pickerAlpha;
        private StColorPickerRgb pickerRgb;
        private System.Windows.Forms.Button btnShowRgb;
        private System.Windows.Forms.Button btnShowAci;
        private System.Windows.Forms.TextBox textBoxRgbHex;
        private System.Windows.Forms.CheckBox checkBoxSmoothing;
    }
}
