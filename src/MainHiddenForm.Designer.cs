using System;
using System.ComponentModel;

using System.Diagnostics;


using System.Drawing;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Braranex.VisualizzaDoc.WinApp
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class MainHiddenForm
	{
		//Form overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components is object)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		//Required by the Windows Form Designer

		private System.ComponentModel.IContainer components;
		[AccessedThroughProperty("TerminalWorker")]
		private global::System.ComponentModel.BackgroundWorker _TerminalWorker;

		[AccessedThroughProperty("TerminalWaiterTimer")]
		private global::System.Windows.Forms.Timer _TerminalWaiterTimer;
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.

		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            TerminalWorker = new BackgroundWorker();
            TerminalWaiterTimer = new Timer(components);
            SuspendLayout();
            // 
            // TerminalWorker
            // 
            TerminalWorker.WorkerReportsProgress = true;
            TerminalWorker.WorkerSupportsCancellation = true;
            // 
            // TerminalWaiterTimer
            // 
            TerminalWaiterTimer.Interval = 500;
            // 
            // MainHiddenForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(124, 48);
            FormBorderStyle = FormBorderStyle.None;
            Name = "MainHiddenForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MainForm";
            WindowState = FormWindowState.Minimized;
            ResumeLayout(false);
		}

		internal virtual global::System.ComponentModel.BackgroundWorker TerminalWorker
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			get
			{
				return _TerminalWorker;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				RunWorkerCompletedEventHandler _Event_RunWorkerCompleted = TerminalWorker_RunWorkerCompleted;
				DoWorkEventHandler _Event_DoWork = TerminalWorker_DoWork;
				ProgressChangedEventHandler _Event_ProgressChanged = TerminalWorker_ProgressChanged;
				if (_TerminalWorker != null)
				{
					_TerminalWorker.RunWorkerCompleted -= _Event_RunWorkerCompleted;
					_TerminalWorker.DoWork -= _Event_DoWork;
					_TerminalWorker.ProgressChanged -= _Event_ProgressChanged;
				}
				_TerminalWorker = value;
				if (_TerminalWorker != null)
				{
					_TerminalWorker.RunWorkerCompleted += _Event_RunWorkerCompleted;
					_TerminalWorker.DoWork += _Event_DoWork;
					_TerminalWorker.ProgressChanged += _Event_ProgressChanged;
				}
			}
		}

		internal virtual global::System.Windows.Forms.Timer TerminalWaiterTimer
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			get
			{
				return _TerminalWaiterTimer;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler _Event_Tick = TerminalWaiterTimer_Tick;
				if (_TerminalWaiterTimer != null)
				{
					_TerminalWaiterTimer.Tick -= _Event_Tick;
				}
				_TerminalWaiterTimer = value;
				if (_TerminalWaiterTimer != null)
				{
					_TerminalWaiterTimer.Tick += _Event_Tick;
				}
			}
		}
	}
}
