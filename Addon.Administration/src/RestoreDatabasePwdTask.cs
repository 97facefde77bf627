/*
 * Runs the program's executable from the common app path with /PWDADM and waits for it to exit,
 * marking the single status entry Completed on exit code 0. A non-zero exit code is thrown as an
 * exception, so it goes through the same catch as a launch failure. That catch logs it, records an
 * UnexplainedError issue with code 0 and sets the status to Failed.
 */
using System;
using System.Diagnostics;
using System.IO;

using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace Addon.Administration
{
	internal class RestoreDatabasePwdTask : AdministrationBaseTask
	{
		public override void Perform(Logger logger, GlobalState globalState)
		{
			if (!CommonTaskFunctions.InitTask())
			{
				return;
			}

			try
			{
				if (!StandAlone)
				{
					SetStatus("Ändrar installationen", StatusTypes.NotStarted);
					SetStatus("Ändrar installationen", StatusTypes.InProgress);

					string commonAppPath, commonAppDir, shared, installDir;
					commonAppPath = commonAppDir = shared = installDir = "";

					GetRegistryPaths(
						ref installDir,
						ref commonAppPath,
						ref commonAppDir,
						ref shared);

					Process process = Process.Start(Path.Combine(commonAppPath, GetExeFileName()), "/PWDADM");

					// Permits the started process to bring its own window to the foreground, which
					// Windows otherwise restricts.
					User32.AllowSetForegroundWindow(process.Id);

					process.WaitForExit();

					if (process.ExitCode != 0)
					{
						throw (new Exception(string.Format("Processen avslutades med felkod {0}.", process.ExitCode)));
					}

					SetStatus("Ändrar installationen", StatusTypes.Completed);
				}
			}
			catch (Exception exc)
			{
				Logger.LogError("RestoreDatabasePwd exception: {0}", exc.ToString());

				GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(
					AdminIssueFactory.AdminIssueType.UnexplainedError,
					0));

				SetStatus("Ändrar installationen", StatusTypes.Failed);
			}
		}

		public override TaskType TaskType
		{
			get { return TaskType.RestoreDatabasePwd; }
		}
	}
}
