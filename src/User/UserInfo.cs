/*
 * Maps one row of the userInfo table: a user's number and name, company, department, role, stored
 * password field, display preferences, status value and check code. autoid is marked as the key.
 * The preference columns match the ones that LoginService.UpdateThemes writes through
 * UserInfoModel.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace FrameSDK.User
{
    [Table("userInfo")]
    public class UserInfo
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long autoid { get; set; }            // 序号
        public string userNo { get; set; }          // 用户号
        public string userName { get; set; }        // 用户名
        public string companyNo { get; set; }       // 单位编号
        public string companyName { get; set; }     // 单位名称
        public string deptName { get; set; }        // 部门
        public string pwd { get; set; }             // 用户口令
        public string email { get; set; }           // Email
        public string remark { get; set; }          // 备注信息
        public string roleNo { get; set; }          // 角色编号
        public string roleName { get; set; }        // 角色名称
        public string themes { get; set; }          // 主题色
        /// <summary>
        /// The Int16 columns are non-nullable, so a new object holds 0 in bgStyle, bgImg, skin and
        /// status until set.
        /// </summary>
        public Int16 bgStyle { get; set; }          // 背景样式
        public Int16 bgImg { get; set; }            // 背景图片
        public Int16 skin { get; set; }             // 皮肤 
        public string fontSize { get; set; }        // 字体大小
        public string language { get; set; }       // 语言偏好
        public string menuStyle { get; set; }       // 菜单样式
        public Int16 status { get; set; }           // 状态值
        public string parityCode { get; set; }      // 校验码
    }
}
