/*
 * Describes one file to verify after download: its local full path, expected checksum and
 * downloaded name. The constructor decides, from the file's extension and name, whether its
 * checksum should be checked.
 */
using System;
using System.IO;

namespace RenroZo
{
    public class ValidFileSet
    {
        private string _checkSum     = string.Empty;
        private string _fullName     = string.Empty;
        private string _originalName = string.Empty;
        private bool _isNeedCheckSum;

        public string CheckSum
        {
            get { return _checkSum; }
        }

        public string FullName
        {
            get { return _fullName; }
        }

        public string OriginalName
        {
            get { return _originalName; }
        }

        public bool IsNeedCheckSum
        {
            get { return _isNeedCheckSum;}
        }

        public ValidFileSet( string fullName , string checkSum , string originalName )
        {
            _checkSum = checkSum;
            _fullName = fullName;
            _originalName = originalName;

            // The extension test ignores case, so ".DLL" and ".Exe" also count.
            string ext = Path.GetExtension( _fullName );
            if( ext.Equals( ".dll" , StringComparison.OrdinalIgnoreCase ) || ext.Equals( ".exe" , StringComparison.OrdinalIgnoreCase ) )
                _isNeedCheckSum = true;

            string fileName = Path.GetFileName( _fullName );
            // This name match is case-sensitive, unlike the extension test. The launcher test
            // comes last, so it overrides the .exe rule.
            if( fileName.Equals( "GameGuard.des") )
                _isNeedCheckSum = true;

            // luancher는 실행파일이므로 사용중이라서 checkSum을 검사못함.
            if( fileName.Equals( "rob_launcher.exe") )
                _isNeedCheckSum = false;
        }
    }
}
