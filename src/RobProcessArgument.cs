/*
 * Extracts the launch value from the first command-line argument by cutting off a leading prefix
 * ending in "://" or ":/". The whole argument goes to ArgumentPatcher and the cut value to
 * Argument. SetArgument returns false when the caller should stop, after a message box or a close
 * request.
 */
using System;
using System.Windows.Forms;

namespace RenroZo
{
    public class RobProcessArgument
    {
        public string Argument { get { return _argument; } }
        public string ArgumentPatcher { get { return _argumentPatcher; } }
        private readonly string PrefixCut = @"://";
        private readonly string[] PrefixCuts = new string[]{ @"://"};
        private readonly string[] PrefixCuts_Second = new string[] { @":/" };

        private string _argument = string.Empty;
        private string _argumentPatcher = string.Empty;

        public RobProcessArgument()
        {
        }

		public bool SetArgument(string[] args)
        {
            if (RobLauncherStringBundle.SingleProcess)
            {
                return true;
            }

            if (args == null || args.Length == 0 )
            {
                DialogResult dr =
                    MessageBox.Show(RobLauncherStringBundle.GetString(StringIds.NeedArgument));

                if (DialogResult.OK == dr)
                {
                    return false;
                }
            }

			// Any exception while reading or splitting args[0] is caught and shown in a message
			// box; the method returns false when that box returns OK.
			try
			{
				_argumentPatcher = args[0];
				if (args[0].Contains(PrefixCut))
				{
					var items = args[0].Split(PrefixCuts, StringSplitOptions.None);

					if( 1 == items.Length )
					{
						_argument = items[0];
					}
					else if( 2 == items.Length )
					{
						_argument = items[1];
					}
					else
					{
						RobLauncherMgmt.Instance.CloseApplication_ByError("To launch the game, press 'GAME START' button on homepage again.");
						return false;
					}
				}
				else
				{
					var items = args[0].Split(PrefixCuts_Second, StringSplitOptions.None);
					if (1 == items.Length)
					{
						_argument = items[0];
					}
					else if (2 == items.Length)
					{
						_argument = items[1];
					}
					else
					{
						RobLauncherMgmt.Instance.CloseApplication_ByError("To launch the game, press 'GAME START' button on homepage again.");
						return false;
					}
				}
			}
			catch (Exception error)
			{
				DialogResult dr =
					MessageBox.Show("RobProcessArgument:SetArgument Replace Exception \n" + error.Message);

                if (DialogResult.OK == dr)
                {
                    return false;
                }
			}
			
			return true;
        }
    }
}
