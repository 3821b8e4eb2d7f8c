namespace Padding_remover
{
    partial class Main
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.Log_list_box = new System.Windows.Forms.ListBox();
            this.Log_level_error_checkbox = new System.Windows.Forms.CheckBox();
            this.Log_level_warn_checkbox = new System.Windows.Forms.CheckBox();
            this.Log_level_info_checkbox = new System.Windows.Forms.CheckBox();
            this.Log_level_debug_checkbox = new System.Windows.Forms.CheckBox();
            this.Dump_logs_button = new System.Windows.Forms.Button();
            this.Clear_logs_button = new System.Windows.Forms.Button();
            this.Version_label = new System.Windows.Forms.Label();
            this.Select_files_button = new System.Windows.Forms.Button();
            this.Progress_bar = new System.Windows.Forms.ProgressBar();
            this.Reduce_transparent_numbox = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.Reduce_transparent_numbox)).BeginInit();
            this.SuspendLayout();
            // 
            // Log_list_box
            // 
            this.Log_list_box.BackColor = System.Drawing.SystemColors.Control;
            this.Log_list_box.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Log_list_box.HorizontalScrollbar = true;
            this.Log_list_box.Location = new System.Drawing.Point(0, 0);
            this.Log_list_box.Name = "Log_list_box";
            this.Log_list_box.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.Log_list_box.Size = new System.Drawing.Size(838, 160);
            this.Log_list_box.TabIndex = 0;
            // 
            // Log_level_error_checkbox
            // 
            this.Log_level_error_checkbox.AutoSize = true;
            this.Log_level_error_checkbox.Checked = true;
            this.Log_level_error_checkbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Log_level_error_checkbox.Location = new System.Drawing.Point(0, 173);
            this.Log_level_error_checkbox.Name = "Log_level_error_checkbox";
            this.Log_level_error_checkbox.Size = new System.Drawing.Size(65, 17);
            this.Log_level_error_checkbox.TabIndex = 1;
            this.Log_level_error_checkbox.Text = "ERROR";
            this.Log_level_error_checkbox.UseVisualStyleBackColor = true;
            // 
            // Log_level_warn_checkbox
            // 
            this.Log_level_warn_checkbox.AutoSize = true;
            this.Log_level_warn_checkbox.Checked = true;
            this.Log_level_warn_checkbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Log_level_warn_checkbox.Location = new System.Drawing.Point(69, 173);
            this.Log_level_warn_checkbox.Name = "Log_level_warn_checkbox";
            this.Log_level_warn_checkbox.Size = new System.Drawing.Size(60, 17);
            this.Log_level_warn_checkbox.TabIndex = 2;
            this.Log_level_warn_checkbox.Text = "WARN";
            this.Log_level_warn_checkbox.UseVisualStyleBackColor = true;
            // 
            // Log_level_info_checkbox
            // 
            this.Log_level_info_checkbox.AutoSize = true;
            this.Log_level_info_checkbox.Checked = true;
            this.Log_level_info_checkbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Log_level_info_checkbox.Location = new System.Drawing.Point(132, 173);
            this.Log_level_info_checkbox.Name = "Log_level_info_checkbox";
            this.Log_level_info_checkbox.Size = new System.Drawing.Size(51, 17);
            this.Log_level_info_checkbox.TabIndex = 3;
            this.Log_level_info_checkbox.Text = "INFO";
            this.Log_level_info_checkbox.UseVisualStyleBackColor = true;
            // 
            // Log_level_debug_checkbox
            // 
            this.Log_level_debug_checkbox.AutoSize = true;
            this.Log_level_debug_checkbox.Location = new System.Drawing.Point(188, 173);
            this.Log_level_debug_checkbox.Name = "Log_level_debug_checkbox";
            this.Log_level_debug_checkbox.Size = new System.Drawing.Size(64, 17);
            this.Log_level_debug_checkbox.TabIndex = 4;
            this.Log_level_debug_checkbox.Text = "DEBUG";
            this.Log_level_debug_checkbox.UseVisualStyleBackColor = true;
            // 
            // Dump_logs_button
            // 
            this.Dump_logs_button.Location = new System.Drawing.Point(257, 170);
            this.Dump_logs_button.Name = "Dump_logs_button";
            this.Dump_logs_button.Size = new System.Drawing.Size(75, 25);
            this.Dump_logs_button.TabIndex = 5;
            this.Dump_logs_button.Text = "Dump logs";
            this.Dump_logs_button.UseVisualStyleBackColor = true;
            this.Dump_logs_button.Click += new System.EventHandler(this.Dump_logs_button_Click);
            // 
            // Clear_logs_button
            // 
            this.Clear_logs_button.Location = new System.Drawing.Point(338, 170);
            this.Clear_logs_button.Name = "Clear_logs_button";
            this.Clear_logs_button.Size = new System.Drawing.Size(75, 25);
            this.Clear_logs_button.TabIndex = 6;
            this.Clear_logs_button.Text = "Clear logs";
            this.Clear_logs_button.UseVisualStyleBackColor = true;
            this.Clear_logs_button.Click += new System.EventHandler(this.Clear_logs_button_Click);
            // 
            // Version_label
            // 
            this.Version_label.AutoSize = true;
            this.Version_label.Location = new System.Drawing.Point(745, 173);
            this.Version_label.Name = "Version_label";
            this.Version_label.Size = new System.Drawing.Size(0, 13);
            this.Version_label.TabIndex = 7;
            // 
            // Select_files_button
            // 
            this.Select_files_button.Location = new System.Drawing.Point(525, 375);
            this.Select_files_button.Name = "Select_files_button";
            this.Select_files_button.Size = new System.Drawing.Size(144, 40);
            this.Select_files_button.TabIndex = 8;
            this.Select_files_button.Text = "Select";
            this.Select_files_button.UseVisualStyleBackColor = true;
            this.Select_files_button.Click += new System.EventHandler(this.Select_files_button_Click);
            // 
            // Progress_bar
            // 
            this.Progress_bar.Location = new System.Drawing.Point(0, 256);
            this.Progress_bar.Name = "Progress_bar";
            this.Progress_bar.Size = new System.Drawing.Size(838, 134);
            this.Progress_bar.TabIndex = 9;
            // 
            // Reduce_transparent_numbox
            // 
            this.Reduce_transparent_numbox.Location = new System.Drawing.Point(298, 308);
            this.Reduce_transparent_numbox.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.Reduce_transparent_numbox.Name = "Reduce_transparent_numbox";
            this.Reduce_transparent_numbox.Size = new System.Drawing.Size(40, 20);
            this.Reduce_transparent_numbox.TabIndex = 10;
            this.Reduce_transparent_numbox.Value = new decimal(new int[] {
            63,
            0,
            0,
            0});
            // 
            // Main
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(838, 478);
            this.Controls.Add(this.Reduce_transparent_numbox);
            this.Controls.Add(this.Select_files_button);
            this.Controls.Add(this.Clear_logs_button);
            this.Controls.Add(this.Dump_logs_button);
            this.Controls.Add(this.Version_label);
            this.Controls.Add(this.Log_level_debug_checkbox);
            this.Controls.Add(this.Log_level_info_checkbox);
            this.Controls.Add(this.Log_level_warn_checkbox);
            this.Controls.Add(this.Log_level_error_checkbox);
            this.Controls.Add(this.Log_list_box);
            this.Controls.Add(this.Progress_bar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(854, 517);
            this.MinimumSize = new System.Drawing.Size(854, 517);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Main";
            ((System.ComponentModel.ISupportInitialize)(this.Reduce_transparent_numbox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox Log_list_box;
        private System.Windows.Forms.CheckBox Log_level_error_checkbox;
        private System.Windows.Forms.CheckBox Log_level_warn_checkbox;
        private System.Windows.Forms.CheckBox Log_level_info_checkbox;
        private System.Windows.Forms.CheckBox Log_level_debug_checkbox;
        private System.Windows.Forms.Label Version_label;
        private System.Windows.Forms.Button Dump_logs_button;
        private System.Windows.Forms.Button Clear_logs_button;
        private System.Windows.Forms.Button Select_files_button;
        private System.Windows.Forms.ProgressBar Progress_bar;
        private System.Windows.Forms.NumericUpDown Reduce_transparent_numbox;
    }
}
