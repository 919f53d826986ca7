/*
 * Works out what a run must update by comparing the local and web update lists for the launcher
 * and for the game, and stores the results as bit flags in NeedToDo. Check resets the flags, then
 * tests the launcher list, the launcher executable's entry, the launcher checksum and finally the
 * game list. Each CompareVersion is created on first access and reused by later calls.
 */
namespace RenroZo
{
    public class RobVersionCheck
    {
        /// <summary>
        /// Each flag is a distinct bit, so several can be combined in one int.
        /// </summary>
        public const int Need_UpdateLauncher = 0x02;
        public const int Need_UpdateGame = 0x04;
        public const int Need_UpdateLauncherResource = 0x08;

        private int _needToDo;
        private CompareVersion _compareLauncherAndPatcher;
        private CompareVersion _compareGame;
        
        public int NeedToDo
        {
            get
            {
                return _needToDo;
            }
        }

        public CompareVersion CompareLauncherAndPatcher
        {
            get
            {
                if( null == _compareLauncherAndPatcher )
                {
                    _compareLauncherAndPatcher = new CompareVersion( 
                        RobLauncherStringBundle.localDirectory ,
                        RobLauncherStringBundle.LauncherUpdateLstName ,
                        RobLauncherStringBundle.WebAdressLauncherUpdateFilePath );
                }
                
                return _compareLauncherAndPatcher;
            }
        }

        public CompareVersion CompareGame
        {
            get
            {
                if( null == _compareGame )
                {
                    _compareGame = new CompareVersion( 
                                                      RobLauncherStringBundle.localDirectory ,
                                                      RobLauncherStringBundle.GameUpdateLstName ,
                                                      RobLauncherStringBundle.WebAdressGameUpdateFilePath );
                }

                return _compareGame;
            }
        }

        
        public RobVersionCheck()
        {
            
        }

        /// <summary>
        /// Returns false only when a comparison reports an error other than a version mismatch; any
        /// flags set before that point stay set. Example: if the launcher lists differ and so does
        /// the launcher file, NeedToDo becomes 0x08 | 0x02 = 0x0A, and a differing game list makes
        /// it 0x0E.
        /// </summary>
        public bool Check()
        {
            _needToDo = 0;
            {
                bool isOtherError;
                if( false == CompareLauncherAndPatcher.CompareLocalAndWeb( out isOtherError ) )
                {
                    if( false == isOtherError )
                    {
                        AddNeedToDo( Need_UpdateLauncherResource );

                        // Uses the same file-name hash key that FileListData uses for its checksum
                        // entries.
                        int fileNameKey = RobLauncherStringBundle.LauncherFileName.GetHashCode();
                        if (false == CompareLauncherAndPatcher.CompareSpecificFile(fileNameKey))
                        {
                            AddNeedToDo( Need_UpdateLauncher );
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // The separate checksum test runs only when the launcher is not already flagged.
                if ( false == IsNeedToDo( Need_UpdateLauncher ) 
                    && false ==  CompareLauncherAndPatcher.CompareLuancherCheckSum() )
                {
                    AddNeedToDo( Need_UpdateLauncher );
                }

                if ( false == CompareGame.CompareLocalAndWeb( out isOtherError ) )
                {
                    if ( false == isOtherError )
                    {
                        AddNeedToDo( Need_UpdateGame );
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// True only if every bit in the argument is set: with 0x0A, IsNeedToDo(0x02) is true and
        /// IsNeedToDo(0x06) is false.
        /// </summary>
        public bool IsNeedToDo( int needToDo )
        {
            return needToDo == ( _needToDo & needToDo );
        }

        public void AddToBeUpdatedList( string fileName )
        {

        }

        private void AddNeedToDo( int needToDo )
        {
            _needToDo |= needToDo;
        }
    }
}
